/*
 * Checks that the conflicts tool window turns each refactoring conflict into one root occurrence
 * node, keeping input order, text and severity, and that the conflict info provider answers only
 * for conflict infos. A private IConflict stub feeds both tests with a fixed severity and
 * description.
 */
using System.Linq;
using JetBrains.Application.UI.TreeModels;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows;
using JetBrains.Util;
using Xunit;

namespace JetBrains.ReSharper.Refactorings.UI.Tests
{
  public class ConflictsTests
  {
    /// <summary>
    /// Minimal immutable conflict: the tests need only a severity and a text, both fixed at
    /// construction.
    /// </summary>
    private sealed class Conflict : IConflict
    {
      public Conflict(ConflictSeverity severity, string description)
      {
        Severity = severity;
        Description = description;
      }

      public ConflictSeverity Severity { get; }
      public string Description { get; }
    }

    [Fact]
    public void ConflictsToolWindowListsEachConflictAsAnOccurrence()
    {
      var descriptor = new ConflictsToolWindowDescriptor(new Solution("Tests"));
      // The conflicts are given error first, then warning, and the assertions below expect the
      // roots in that same order, so the model keeps input order and does not sort by severity.
      descriptor.UpdateConflicts(new IConflict[]
      {
        new Conflict(ConflictSeverity.ERROR, "'Shape' is used in 'Report.Print()'"),
        new Conflict(ConflictSeverity.WARNING, "'Circle.Area' overrides a member of 'Shape'")
      });

      // Each root node's data value is cast to ConflictInfo; a node carrying any other data would
      // make the cast throw and fail the test.
      var infos = descriptor.Model.RootsUnsorted.Select(node => (ConflictInfo) node.DataValue).ToList();
      // The dump of each info must be exactly the conflict's description, with no severity prefix.
      Assert.Equal(new[] {"'Shape' is used in 'Report.Print()'", "'Circle.Area' overrides a member of 'Shape'"}, infos.Select(i => i.DumpToString()));
      Assert.Equal("ERROR, WARNING", string.Join(", ", infos.Select(i => i.Severity)));
      Assert.Equal("Resolve conflicts", descriptor.Title.Value);
      // Every root must start visible, so none is filtered out by default.
      Assert.All(descriptor.Model.RootsUnsorted, node => Assert.True(descriptor.VisibilityState(node)));
    }

    [Fact]
    public void ConflictInfoProviderAnswersForConflictsOnly()
    {
      var provider = new ConflictInfoProvider();
      var info = new ConflictInfo(new Conflict(ConflictSeverity.WARNING, "unused"), new Solution("Tests"));

      Assert.True(provider.IsApplicable(info));
      Assert.Same(info, provider.GetMergeContext(info).Occurrence);
      Assert.Same(info.MergeContext, provider.GetMergeContext(info));
      // A conflict has no place in a source file, so the provider reports the invalid text range
      // and no type member.
      Assert.Equal(TextRange.InvalidRange, provider.GetTextRange(info));
      Assert.Null(provider.GetTypeMember(info));
      // Null input gets the shared empty merge context rather than an exception.
      Assert.Same(OccurrenceMergeContext.Empty, provider.GetMergeContext(null));
      Assert.False(provider.IsApplicable(null));
    }
  }
}
