/*
 * Shows stack-trace text in a themed tool window, and renders stack traces into WPF content whose
 * links are resolved against the solution. The constructor checks the solution owner once to
 * decide whether tool windows may be used. Only when they may does it look up the tool window
 * class and register placeholder content that explains how to invoke the explore action. Open and
 * OpenWithoutNormalization both assert that documents are committed, register a "Stack Trace" tool
 * window instance whose content lambda builds a view control, and show it. RenderWpf normalizes
 * and parses the text, then walks the parse tree with a visitor that becomes the returned builder.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Media;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.ActionSystem.ActionManager;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.IDE.ResultList;
using JetBrains.IDE.StackTrace;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.StackTraces;
using JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace;
using JetBrains.ReSharper.Feature.Services.UI.ActiveText;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Files;
using JetBrains.Text;
using JetBrains.Threading;
using JetBrains.UI.Controls;
using JetBrains.UI.RichText;
using JetBrains.Util.Colors;
using JetBrains.Util.Logging;

namespace JetBrains.Psi.Features.UIInteractive.Core.StackTraces
{
    /// <summary>
    /// Solution-level implementation of the base stack-trace manager with interactive UI. Every
    /// dependency is captured in the constructor and never reassigned.
    /// </summary>
    [SolutionComponent]
    public class StackTraceManagerInteractive : StackTraceManager
    {
        private readonly IUIApplication myEnvironment;
        /// <summary>
        /// Component lifetime passed to RegisterInstance, so registered tool window instances are
        /// bound to it rather than to the caller.
        /// </summary>
        private readonly Lifetime myLifetime;
        private readonly ISolution mySolution;
        private readonly IPsiFiles myPsiFiles;
        private readonly IShellLocks myShellLocks;
        private readonly LinkNavigator myLinkNavigator;
        private readonly StackTraceSessionFactory myStackTraceSessionFactory;
        /// <summary>
        /// Stays null unless myToolWindowsAllowed is true, which is why both Open methods test that
        /// flag before touching it.
        /// </summary>
        private readonly ToolWindowClass myToolWindowClass;
        private readonly StackTracePathResolverCache myPathResolverCache;
        private readonly StackTraceOptions myOptions;
        /// <summary>
        /// Computed once from ISolutionOwner.IsRealSolutionOwner and gates all tool window use for
        /// the component's life.
        /// </summary>
        private readonly bool myToolWindowsAllowed;
        private readonly ResultListManager myResultListManager;
        private readonly IActionBarManager myActionBarManager;

        public StackTraceManagerInteractive(IUIApplication environment, Lifetime lifetime, ISolution solution, IActionManager actionManager,
            ToolWindowManager toolWindowManager, IPsiFiles psiFiles, IShellLocks shellLocks, LinkNavigator linkNavigator,
            StackTraceSessionFactory stackTraceSessionFactory, StackTraceToolWindowDescriptor toolWindowDescriptor,
            StackTracePathResolverCache pathResolverCache, ResultListManager resultListManager, StackTraceOptions options,
            IActionBarManager actionBarManager) : base(pathResolverCache, solution)
        {
            myEnvironment = environment;
            myLifetime = lifetime;
            mySolution = solution;
            myPsiFiles = psiFiles;
            myShellLocks = shellLocks;
            myLinkNavigator = linkNavigator;
            myStackTraceSessionFactory = stackTraceSessionFactory;
            myPathResolverCache = pathResolverCache;
            myResultListManager = resultListManager;
            myActionBarManager = actionBarManager;
            myOptions = options;
            myToolWindowsAllowed = solution.GetComponent<ISolutionOwner>().IsRealSolutionOwner;
            if (myToolWindowsAllowed)
            {
                // Class lookup and empty-content registration happen only for a real solution
                // owner; otherwise no tool window state is set up at all.
                myToolWindowClass = toolWindowManager.Classes[toolWindowDescriptor];

                // The lambda receives its own lifetime lt; the live colors, both change
                // subscriptions and the label's binding all end with lt.
                myToolWindowClass.RegisterEmptyContent(lifetime, lt =>
                                                                 {
                                                                     // Live colors track the current theme: their Value
                                                                     // seeds the label's initial colors, and the Change
                                                                     // subscriptions further down keep them in sync.
                                                                     var backgroundProperty = myEnvironment.Theming.CreateLiveColor(lt,
                                                                                                                                    ThemeColor.ToolWindowBackground);
                                                                     var foregroundProperty = myEnvironment.Theming.CreateLiveColor(lt,
                                                                                                                                    ThemeColor.ToolWindowForeground);
                                                                     var emptyLabel = new RichTextLabel(environment)
                                                                                      {
                                                                                          BackColor = backgroundProperty.Value.GDIColor,
                                                                                          ForeColor = foregroundProperty.Value.GDIColor,
                                                                                          Dock = DockStyle.Fill
                                                                                      };
                                                                     emptyLabel.RichTextBlock.Add(new RichText("No stack traces available", new TextStyle(FontStyle.Bold)));
                                                                     // The hint is "Use " followed by the text the action
                                                                     // manager gives for executing
                                                                     // ExploreStackTraceAction, so it reflects the actual
                                                                     // shortcut binding.
                                                                     emptyLabel.RichTextBlock.Add(
                                                                                                  new RichText(
                                                                                                               "Use " +
                                                                                                               ShortcutManagerEx
                                                                                                                            .GetHowToExecuteText
                                                                                                                                <ExploreStackTraceAction>(actionManager),
                                                                                                               TextStyle.Default));
                                                                     // Places the rich text block in the middle-center of
                                                                     // the label, which is docked to fill the tool
                                                                     // window.
                                                                     emptyLabel.RichTextBlock.Parameters = new RichTextBlockParameters(8,
                                                                                                                                       ContentAlignment.
                                                                                                                                           MiddleCenter);

                                                                     // Only non-null new values are applied, and only
                                                                     // while lt is alive, so a theme switch repaints the
                                                                     // placeholder without rebuilding it.
                                                                     backgroundProperty.Change.Advise_NewNotNull(lt,
                                                                                                                 x => emptyLabel.BackColor =
                                                                                                                     x.New.GDIColor);
                                                                     foregroundProperty.Change.Advise_NewNotNull(lt, x => emptyLabel.ForeColor =
                                                                                                                          x.New.GDIColor);
                                                                     // The label is bound to lt, so it goes away together
                                                                     // with the subscriptions that update it.
                                                                     return new EitherControl(emptyLabel).BindToLifetime(lt);
                                                                 });
            }
        }

        /// <summary>
        /// Shows the text in a view whose session factory normalizes it before it becomes a
        /// document.
        /// </summary>
        public override void Open(string stackTraceText)
        {
            // Precondition: all documents must be committed before a stack-trace view is created.
            myPsiFiles.AssertAllDocumentAreCommitted();

            // Without tool window support the call is reported through Logger.Fail and returns;
            // nothing is shown.
            if (!myToolWindowsAllowed)
            {
                Logger.Fail("Cannot show stack trace when tool windows are not allowed");
                return;
            }

            // The content lambda receives the instance lifetime lt and the instance itself.
            // Everything created inside is scoped to lt.
            var toolWindow = myToolWindowClass.RegisterInstance(myLifetime, "Stack Trace", null,
                                                                (lt, twi) =>
                                                                {
                                                                    var theming = myEnvironment.Theming;
                                                                    var backgroundProperty = theming.CreateLiveColor(lt,
                                                                                                                     ThemeColor.ToolWindowBackground);
                                                                    theming.CreateLiveColor(lt, ThemeColor.ToolWindowForeground);

                                                                    // The raw text is passed on as is.
                                                                    // StackTraceViewAvalonControl hands it to
                                                                    // StackTraceSessionFactory.CreateStackTraceSession,
                                                                    // which performs the normalization.
                                                                    var viewControl = new StackTraceViewAvalonControl(lt, myStackTraceSessionFactory, myShellLocks,
                                                                                                                      myResultListManager, myActionBarManager, stackTraceText);
                                                                    // The theme supplies a GDI color, but the view is a
                                                                    // WPF control, so the color is converted and wrapped
                                                                    // in a SolidColorBrush.
                                                                    viewControl.Background =
                                                                        new SolidColorBrush(backgroundProperty.Value.GDIColor.ToAvalonColor());
                                                                    // Each theme change builds a fresh brush instead of
                                                                    // mutating the old one.
                                                                    backgroundProperty.Change.Advise_NewNotNull(lt, x => viewControl.Background = 
                                                                        new SolidColorBrush(x.New.GDIColor.ToAvalonColor()));

                                                                    return new EitherControl(lt, viewControl);
                                                                });
            // Forces the content lambda to produce its control, then shows the window; both Open
            // methods end this way.
            toolWindow.EnsureControlCreated().Show(true);
        }

        /// <summary>
        /// Same flow as Open, but the view keeps the text exactly as given and also receives the
        /// stack-trace options.
        /// </summary>
        public override void OpenWithoutNormalization(string stackTraceText)
        {
            myPsiFiles.AssertAllDocumentAreCommitted();

            if (!myToolWindowsAllowed)
            {
                Logger.Fail("Cannot show stack trace when tool windows are not allowed");
                return;
            }

            var toolWindow = myToolWindowClass.RegisterInstance(myLifetime, "Stack Trace", null,
                                                                (lt, twi) =>
                                                                {
                                                                    var theming = myEnvironment.Theming;
                                                                    var backgroundProperty = theming.CreateLiveColor(lt,
                                                                                                                     ThemeColor.ToolWindowBackground);
                                                                    theming.CreateLiveColor(lt, ThemeColor.ToolWindowForeground);

                                                                    // This view variant takes myOptions in addition to
                                                                    // the dependencies that Open passes.
                                                                    var viewControl = new StackTraceViewAvalonControlWithoutNormalization(lt,
                                                                                                                                          myOptions,
                                                                                                                                          myStackTraceSessionFactory,
                                                                                                                                          myShellLocks,
                                                                                                                                          myResultListManager,
                                                                                                                                          myActionBarManager,
                                                                                                                                          stackTraceText);
                                                                    viewControl.Background =
                                                                        new SolidColorBrush(backgroundProperty.Value.GDIColor.ToAvalonColor());
                                                                    backgroundProperty.Change.Advise_NewNotNull(lt, x => viewControl.Background =
                                                                        new SolidColorBrush(x.New.GDIColor.ToAvalonColor()));

                                                                    return new EitherControl(lt, viewControl);
                                                                });
            toolWindow.EnsureControlCreated().Show(true);
        }

        [Guard(Rgc.Guarded)]
        public IStackTraceWpfBuilderWithResolve RenderWpf([NotNull] Lifetime lifetime, [NotNull] string text,
                                                            System.Windows.Media.Color expectedBackground)
        {
            // The normalized string is used both for lexing and by the visitor, so parse-tree
            // offsets refer to the same text the visitor holds.
            var normalized = JetBrains.Util.StackTraceParser.StackTraceLexerUtil.Normalize(text);

            var stackTraceParser =
                new JetBrains.Util.StackTraceParser.StackTraceParser(new JetBrains.Util.StackTraceParser.StackTraceLexer(new StringBuffer(normalized)));
            // Parse must run before RootNode is read.
            stackTraceParser.Parse();

            // The visitor builds the WPF output and resolves frames through the solution, link
            // navigator and path resolver cache; the expected background is passed along with
            // them.
            var visitor = new StackTraceWpfBuilderWithResolve(lifetime, mySolution, myLinkNavigator, myPathResolverCache, normalized,
                                                                expectedBackground);
            // The tree walk runs inside a compilation context scope created for
            // UniversalModuleReferenceContext.Instance, and the using block disposes that scope as
            // soon as the walk finishes.
            using (var cookie = CompilationContextCookie.GetOrCreate(UniversalModuleReferenceContext.Instance))
            {
                stackTraceParser.RootNode.Accept(visitor);
            }
            // The visitor holds the result of the walk and is returned as the builder itself.
            return visitor;
        }
    }
}
