/*
 * Drives a code-completion lookup outside a running IDE and prints what it shows at each step. Run
 * gets a window manager from CreateManager and opens a lookup of the given names at the caret of a
 * one-file editor through Open. It then types the prefix one character at a time, telling the
 * lookup after each character, and finally completes the selection and reports the text and the
 * lookup's state. Items supplies the names and is also its own selection strategy, always
 * selecting the first item left after filtering. Rows renders the window's current rows with the
 * selected one in brackets.
 */
using System;
using System.Linq;
using JetBrains.Application.CommandProcessing;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Fonts;
using JetBrains.Application.UI.Tooltips;
using JetBrains.DocumentModel;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Psi.Features.UIInteractive.Core.CodeCompletion.Lookup;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup;
using JetBrains.ReSharper.Feature.Services.Lookup;
using JetBrains.ReSharper.Feature.Services.Util;
using JetBrains.ReSharper.Psi;
using JetBrains.TextControl;
using JetBrains.Util;

namespace CompletionAndTemplates
{
  /// <summary>The IDE's part around 034's completion lookup: an editor, a solution and items of its own.</summary>
  public static class Completion
  {
    /// <summary>Opens a lookup at the end of the text with the names as items, types the prefix and completes.</summary>
    public static void Run(Lifetime lifetime, UIApplication application, string text, string prefix, string[] names)
    {
      var manager = CreateManager(application);
      var editor = new SimpleTextControl(lifetime, new Document(text, "Sample.cs"), application.Threading);
      // With the caret at the end, the lookup opens on an empty range there and every typed
      // character is appended after the original text.
      editor.Caret.MoveTo(text.Length);
      var lookup = Open(manager, editor, names, new LookupWindowOptions());
      // The cast throws if the window is of another type; Rows needs a VirtualLookupWindow.
      var window = (VirtualLookupWindow) lookup.Window;
      Console.WriteLine("Lookup: " + Rows(window));
      foreach (var c in prefix)
      {
        // The character goes into the document first and then to the lookup. The printed part is
        // everything after the original text: for a 10-character text, after typing "Wr",
        // Substring(10) gives "Wr".
        editor.Type(c.ToString());
        lookup.NotifyTyping(c);
        Console.WriteLine("Typed \"" + editor.Document.GetText().Substring(text.Length) + "\": " + Rows(window));
      }
      // The selection is read before Complete, which may close the lookup; null means nothing is
      // selected, and the message then says so.
      var selected = lookup.GetSelection().Item;
      // Completes with no suffix in insert mode; the returned boolean is printed as is.
      var completed = lookup.Complete(Suffix.Empty, LookupItemInsertType.Insert);
      Console.WriteLine("Complete " + (selected?.DisplayName.ToString() ?? "(nothing selected)") + ": " + completed +
        "; text: " + editor.Document.GetText() + "; lookup closed: " + lookup.IsClosed + "; current lookup: " + (manager.CurrentLookup == null ? "none" : "open"));
    }

    /// <summary>The lookup window manager as the solution's component container makes it.</summary>
    public static LookupWindowManager CreateManager(UIApplication application) =>
      new LookupWindowManager(application, new LookupSummaryTrackerManagerUI(application.ShellLocks, new WindowsHookManager(),
          new LookupAndParameterInfoLayoutersManager()), application.ShellLocks, new CommandProcessor(), null, application.Settings,
        new FontsManager(), application.Theming, new ActionManager(), new TooltipManager(), null);

    /// <summary>Shows a lookup of the names at the editor's caret in a solution of its own.</summary>
    public static Lookup Open(LookupWindowManager manager, SimpleTextControl editor, string[] names, LookupWindowOptions options)
    {
      // Each lookup gets a new solution, and these components are registered before CreateLookup
      // receives it.
      var solution = new Solution("Sample");
      solution.Register(new CompletionFilterIconCache());
      solution.Register(new DaemonSuspender());
      solution.Register(new CompletionStatisticsManager());
      solution.Register(new PsiServices());
      var caret = editor.Caret.Offset();
      // Start and end are both the caret offset, so the range is empty, e.g. 12..12 for a caret at
      // 12.
      var lookup = (Lookup) manager.CreateLookup(editor, new TextRange(caret, caret), new Items(names), solution, options);
      lookup.ShowLookup();
      return lookup;
    }

    /// <summary>The rows of the window, the selected one in brackets.</summary>
    public static string Rows(VirtualLookupWindow window) =>
      window.Items.Count == 0 ? "(empty)" : string.Join(", ", window.Items.Select(row =>
        (ReferenceEquals(row.First, window.GetSelection().Item) ? "[" + row.First.DisplayName + "]" : row.First.DisplayName.ToString())));

    /// <summary>
    /// Wraps one name as a lookup item; Items creates a new one per name each time the items are
    /// requested.
    /// </summary>
    private sealed class Item : TextLookupItemBase
    {
      public Item(string text) : base(text)
      {
      }
    }

    /// <summary>The example's completion source: its names, the first matching one selected.</summary>
    private sealed class Items : ILookupItemsSource, ILookupItemSelectionStrategy
    {
      private readonly string[] myNames;

      public Items(string[] names) { myNames = names; }

      /// <summary>
      /// Builds new Item objects from the stored names on every call, in the order the names were
      /// given.
      /// </summary>
      public LookupItems GetLookupItems(LookupItemAcceptanceContext context) => new LookupItems(myNames.Select(name => (ILookupItem) new Item(name)));

      /// <summary>
      /// The source returns itself as the selection strategy, so GetSelection below decides the
      /// selected row.
      /// </summary>
      public ILookupItemSelectionStrategy SelectionStrategy => this;

      /// <summary>
      /// Selects the first filtered item and ignores previousSelection; when filtering leaves
      /// nothing, FirstOrDefault gives null and nothing is selected.
      /// </summary>
      public LookupSelection GetSelection(FilteredLookupItems items, LookupSelection previousSelection, LookupSelectionKind selectionKind) =>
        new LookupSelection(items.Items.Select(pair => pair.First).FirstOrDefault(), selectionKind);
    }
  }
}
