/*
 * Tests the completion lookup: narrowing by typed prefix, the middle-matching setting, the typing
 * and deletion that close a lookup, and how windows are reused per editor. The assembly-wide
 * attribute runs all tests in this assembly one at a time, because each test registers into
 * Shell.Instance and one test changes application-wide settings. Each test creates its own manager
 * and editor, and Dispose terminates their lifetime.
 */
using System;
using System.Reflection;
using CompletionAndTemplates;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Components;
using JetBrains.DocumentModel;
using JetBrains.Lifetimes;
using JetBrains.Psi.Features.UIInteractive.Core.CodeCompletion.Lookup;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Settings;
using JetBrains.ReSharper.Feature.Services.Lookup;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.TextControl;
using JetBrains.Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JetBrains.Psi.Features.UIInteractive.Core.Tests
{
  /// <summary>The completion lookup on an editor whose text is "var x = " with the caret at its end.</summary>
  public class LookupTests : IDisposable
  {
    private const string Text = "var x = ";
    /// <summary>
    /// The order here is the display order, and Console comes first, so it is selected initially.
    /// Rows shows the selected item in brackets.
    /// </summary>
    private static readonly string[] ourNames = { "Console", "Convert", "Contract", "Math" };
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();
    private readonly UIApplication myApplication = new UIApplication();
    private readonly LookupWindowManager myManager;
    private readonly SimpleTextControl myEditor;

    public LookupTests()
    {
      Shell.Instance.Register(myApplication.ShellLocks);
      Shell.Instance.Register(myApplication);
      myManager = Completion.CreateManager(myApplication);
      myEditor = new SimpleTextControl(myLifetime.Lifetime, new Document(Text), myApplication.Threading);
      // With the caret at the end, typed text follows "= ", and the prefix starts at Text.Length.
      myEditor.Caret.MoveTo(Text.Length);
    }

    public void Dispose() => myLifetime.Terminate();

    /// <summary>
    /// Without options, a default manual lookup is opened.
    /// </summary>
    private Lookup Open(LookupWindowOptions options = null) => Completion.Open(myManager, myEditor, ourNames, options ?? new LookupWindowOptions());

    private static string Rows(Lookup lookup) => Completion.Rows((VirtualLookupWindow) lookup.Window);

    [Fact]
    public void TypingNarrowsTheListAndCompletionInsertsTheSelectedItem()
    {
      var lookup = Open();
      Assert.Same(lookup, myManager.CurrentLookup);
      Assert.Equal("[Console], Convert, Contract, Math", Rows(lookup));

      myEditor.Type("Con");
      Assert.Equal("[Console], Convert, Contract", Rows(lookup));

      // Completion replaces the typed prefix "Con" with the selected item, giving "var x =
      // Console". It also closes the lookup and clears the manager's current lookup.
      Assert.True(lookup.Complete(Suffix.Empty, LookupItemInsertType.Insert));
      Assert.Equal("var x = Console", myEditor.Document.GetText());
      Assert.True(lookup.IsClosed);
      Assert.Null(myManager.CurrentLookup);
    }

    [Fact]
    public void ItemsMatchAnywhereInTheirNameOnlyWithMiddleMatching()
    {
      var lookup = Open();
      myEditor.Type("ver");
      // "ver" is not a prefix of any name and appears only inside Convert, so this match depends
      // on middle matching.
      Assert.Equal("[Convert]", Rows(lookup));
      lookup.Close();

      // The transient binding changes the setting application-wide for the rest of the test.
      myApplication.Settings.BindToContextTransient(ContextRange.ApplicationWide)
        .SetValue((CodeCompletionSettingsKey key) => key.MiddleMatchingCompletion, false);
      // Removes the three typed characters so the text is "var x = " again before reopening.
      myEditor.Document.ReplaceText(new TextRange(Text.Length, Text.Length + 3), "");
      lookup = Open();
      myEditor.Type("ver");
      Assert.Equal("(empty)", Rows(lookup));
      // With nothing to select, Complete returns false and leaves the typed "ver" in place.
      Assert.False(lookup.Complete(Suffix.Empty, LookupItemInsertType.Insert));
      Assert.Equal("var x = ver", myEditor.Document.GetText());
    }

    [Fact]
    public void TypingACharacterNoIdentifierHasClosesTheLookupWithoutCompleting()
    {
      var closed = 0;
      myManager.LookupWindowClosed += (sender, args) => closed++;
      var lookup = Open();
      // "(" cannot be part of an identifier, so the lookup closes once without inserting anything,
      // and the character stays in the text.
      myEditor.Type("Co(");
      Assert.True(lookup.IsClosed);
      Assert.Equal(1, closed);
      Assert.Null(myManager.CurrentLookup);
      Assert.Equal("var x = Co(", myEditor.Document.GetText());
    }

    [Fact]
    public void DeletingThePrefixClosesOnlyAnAutomaticCompletion()
    {
      var lookup = Open();
      myEditor.Type("C");
      // Removing the one typed character brings back an empty prefix. A manual lookup stays open
      // and shows every name again.
      myEditor.Document.ReplaceText(new TextRange(Text.Length, Text.Length + 1), "");
      Assert.False(lookup.IsClosed);
      Assert.Equal("[Console], Convert, Contract, Math", Rows(lookup));
      lookup.Close();

      lookup = Open(new LookupWindowOptions { IsAutomaticCompletion = true });
      myEditor.Type("C");
      myEditor.Document.ReplaceText(new TextRange(Text.Length, Text.Length + 1), "");
      // The same deletion closes a lookup opened as automatic completion.
      Assert.True(lookup.IsClosed);
    }

    [Fact]
    public void ALookupInAnotherEditorGetsAWindowOfItsOwn()
    {
      var first = Open();
      first.Close();
      var other = new SimpleTextControl(myLifetime.Lifetime, new Document(Text), myApplication.Threading);
      other.Caret.MoveTo(Text.Length);
      // The first lookup is already closed, so its window is not replaced by a newer lookup. The
      // new window comes only from the different editor.
      var lookup = Completion.Open(myManager, other, ourNames, new LookupWindowOptions());
      Assert.NotSame(first.Window, lookup.Window);
      Assert.Equal("[Console], Convert, Contract, Math", Rows(lookup));
    }

    [Fact]
    public void ANewLookupClosesTheOneStillOpen()
    {
      var first = Open();
      var second = Open();
      Assert.True(first.IsClosed);
      Assert.False(second.IsClosed);
      Assert.Same(second, myManager.CurrentLookup);
      // A second lookup in the same editor closes the first one but reuses its window.
      Assert.Same(first.Window, second.Window);
    }
  }
}
