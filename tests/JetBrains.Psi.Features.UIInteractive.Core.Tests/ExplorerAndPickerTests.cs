/*
 * Tests the stack trace explorer with its tool window, and the tooltip of the completion type
 * control. Each test gets a new instance, whose constructor registers a fresh UIApplication and
 * its shell locks with Shell.Instance so the code under test can reach them. Dispose terminates
 * the lifetime, ending everything created under it. Protected mouse handlers are raised by
 * reflection through Raise.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CompletionAndTemplates;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Lifetimes;
using JetBrains.Psi.Features.UIInteractive.Core.CodeCompletion.Lookup;
using JetBrains.ReSharper.Feature.Services.CodeCompletion;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.RichText;
using Xunit;

namespace JetBrains.Psi.Features.UIInteractive.Core.Tests
{
  public class ExplorerAndPickerTests : IDisposable
  {
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();
    private readonly UIApplication myApplication = new UIApplication();

    public ExplorerAndPickerTests()
    {
      Shell.Instance.Register(myApplication.ShellLocks);
      Shell.Instance.Register(myApplication);
    }

    public void Dispose() => myLifetime.Terminate();

    [Fact]
    public void TheStackTraceExplorerOpensAStackTraceWindowAndTellsHowToOpenOneWhenNoneIs()
    {
      // The windows out value is the explorer's tool window registry, which is checked for both
      // empty content and opened instances.
      var explorer = CompletionAndTemplates.StackTraces.Create(myLifetime.Lifetime, myApplication, out var windows);
      var hint = (Control) windows.EmptyContent(myLifetime.Lifetime).Control;
      Assert.Equal("No stack traces available" + Environment.NewLine + "Use the Explore Stack Trace action", hint.Text);

      // The window's content is a WPF view (the trace's editor under an action bar); Mono has no WPF to make it.
      try
      {
        // Only these two load failures are swallowed. The window instance must exist even when its
        // content cannot be built, which the title assertion below relies on.
        explorer.Open("System.Exception: boom   at Sample.Program.Main() in Program.cs:line 3");
      }
      catch (Exception e) when (e is TypeLoadException || e is System.IO.FileNotFoundException)
      {
      }
      Assert.Equal("Stack Trace", windows.Instances.Single().Title.Value);
    }

    [Fact]
    public void TheCompletionTypeTooltipCountsTheCompletionsPressedUntilTheMouseLeaves()
    {
      var tooltips = new TooltipManager();
      using (var control = new CompletionTypeControl(myLifetime.Lifetime, new ActionManager(), tooltips, myApplication.Threading))
      {
        // There are two labels but three presses: Basic twice, then Smart once. The tooltip
        // therefore counts "2 times" for Basic and gives no count for the single Smart press.
        control.ShowCompletionType(new[] { new RichTextBlock(new RichText("Basic")), new RichTextBlock(new RichText("Smart")) },
          new[] { CodeCompletionType.BasicCompletion, CodeCompletionType.BasicCompletion, CodeCompletionType.SmartCompletion });
        Raise(control, "OnMouseHover", EventArgs.Empty);
        Assert.Equal("You've pressed Basic completion 2 times and Smart completion." + Environment.NewLine +
                     "Press a code completion shortcut to see more items.", tooltips.Shown.Single().Text);
        Assert.True(tooltips.Shown.Single().IsVisible);

        // Leaving with the mouse hides the same tooltip instead of removing it from Shown.
        Raise(control, "OnMouseLeave", EventArgs.Empty);
        Assert.False(tooltips.Shown.Single().IsVisible);
      }
    }

    /// <summary>
    /// OnMouseHover and OnMouseLeave are protected on Control, so they are invoked by reflection
    /// with the given arguments.
    /// </summary>
    private static void Raise(Control control, string handler, EventArgs args) =>
      typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
  }
}
