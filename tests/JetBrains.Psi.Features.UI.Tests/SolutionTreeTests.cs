/*
 * Tests the solution projects tree. SolutionProjectsModel puts one root node over the solution and
 * lists the accepted projects directly under it, even those inside solution folders.
 * SolutionProjectsViewDescriptor quick search matches project names regardless of case.
 * ProjectFilter decides which projects are accepted.
 */
using System.Linq;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Tooltips;
using JetBrains.ProjectModel;
using JetBrains.Psi.Features.UI.SolutionTree;
using JetBrains.Util;
using Xunit;

namespace JetBrains.Psi.Features.UI.Tests
{
  public class SolutionTreeTests
  {
    /// <summary>
    /// The project name is the file name without extension, and its location sits under /src/. A
    /// null file gives a null name and a null location.
    /// </summary>
    private static Project Project(string file, ProjectKind kind = ProjectKind.PHYSICAL, bool userView = false) =>
      new Project(System.IO.Path.GetFileNameWithoutExtension(file), file == null ? null : FileSystemPath.Parse("/src/" + file),
        new ProjectProperties(kind, userView));

    [Fact]
    public void ModelListsAcceptedProjectsPhysicalFirstAndFiltersByName()
    {
      var solution = new Solution("All");
      var folder = new SolutionFolder("Libraries");
      folder.GetSubItems().Add(Project("Web.Site", ProjectKind.WEB_SITE, userView: true));
      folder.GetSubItems().Add(Project("Core.csproj"));
      solution.GetSubItems().Add(folder);
      solution.GetSubItems().Add(Project("Shared.SHPROJ"));
      solution.GetSubItems().Add(Project("Misc.csproj", ProjectKind.MISC_FILES_PROJECT));
      solution.GetSubItems().Add(Project("MyCore.Tests.csproj"));

      var model = new SolutionProjectsModel(solution);
      var root = (SolutionProjectsModel.ProjectNode) model.Roots.Single();
      Assert.Same(solution, root.Element);
      // Shared.SHPROJ and Misc are dropped. Physical Core and MyCore.Tests come first, in name
      // order, and the web site Web comes after them. The nested folder adds no level.
      Assert.Equal(new[] { "Core", "MyCore.Tests", "Web" }, root.Children.Cast<SolutionProjectsModel.ProjectNode>().Select(x => x.Element.Name));
      Assert.False(root.Children[0].HasChildren);

      var descriptor = new SolutionProjectsViewDescriptor(solution, new UIApplication(), model, new TooltipManager(), new WindowsHookManager(), null);
      Assert.True(descriptor.QuickSearchSupported);
      // "CORE" matches Core and MyCore.Tests by substring, ignoring case, but does not match Web.
      Assert.Equal(new[] { "Core", "MyCore.Tests" }, root.Children.Where(x => descriptor.QuickSearchMatches(x, "CORE"))
        .Cast<SolutionProjectsModel.ProjectNode>().Select(x => x.Element.Name));
      // A node that is not a ProjectNode never matches, even when its text equals the search.
      Assert.False(descriptor.QuickSearchMatches(new TreeModelViewExample.ExampleNode(model, null, "Core"), "core"));
    }

    [Fact]
    public void FilterRejectsNullSharedAndFilelessNonPhysicalProjects()
    {
      // The shared project is rejected by its extension. A physical project without a file is
      // accepted. A user-view web site is accepted only when it has a file.
      Assert.False(ProjectFilter.IsAcceptable(null));
      Assert.False(ProjectFilter.IsAcceptable(Project("Shared.shproj")));
      Assert.True(ProjectFilter.IsAcceptable(Project(null)));
      Assert.False(ProjectFilter.IsAcceptable(Project(null, ProjectKind.WEB_SITE, userView: true)));
      Assert.True(ProjectFilter.IsAcceptable(Project("Site.website", ProjectKind.WEB_SITE, userView: true)));
    }
  }
}
