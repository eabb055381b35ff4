/*
 * Creates read-only in-place text controls that display stack-trace text and wraps each one in a
 * session object. CreateStackTraceSession normalizes the text, ties line wrapping to the WrapLines
 * option and always publishes the session as a result list.
 * CreateStackTraceSessionWithoutNormalization keeps the text as given, takes its wrap setting from
 * the caller and publishes a result list only when a manager is supplied. Both register the
 * session and its text control as data rules, and register them again whenever the control gains
 * focus. The factory keeps one lifetime definition per kind of registration and terminates the
 * previous one on each push, so at most one of each is live across all sessions this factory
 * created.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;
using JetBrains.DocumentModel;
using JetBrains.IDE.ResultList;
using JetBrains.IDE.StackTrace;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Navigation.ExecutionHosting;
using JetBrains.ReSharper.Feature.Services.StackTraces;
using JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace;
using JetBrains.ReSharper.Feature.Services.UI.ActiveText;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.TextControl;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.Util;
using JetBrains.Util.StackTraceParser;

namespace JetBrains.Psi.Features.UIInteractive.Core.StackTraces
{
    [SolutionComponent]
    public class StackTraceSessionFactory
    {
        private readonly IDocumentMarkupManager myDocumentMarkupManager;
        private readonly ISolution mySolution;
        private readonly IShellLocks myLocks;
        private readonly ITextControlManager myTextControlManager;
        private readonly StackTraceOptions myOptions;
        private readonly IIdeInMemoryDocumentFactory myIdeDocumentFactory;
        private readonly IWindowsHookManager myHookManager;
        private readonly StackTracePathResolverCache myPathResolverCache;
        private readonly IMainWindowPopupWindowContext myMainWindowPopupWindowContext;
        private readonly IActionManager myActionManager;
        private readonly CandidatesNavigator myCandidatesNavigator;
        private readonly LinkNavigator myLinkNavigator;

        public StackTraceSessionFactory(IDocumentMarkupManager documentMarkupManager,
                                        IShellLocks locks, ITextControlManager textControlManager,
                                        ISolution solution, StackTraceOptions options,
                                        IIdeInMemoryDocumentFactory ideDocumentFactory, 
                                        IWindowsHookManager hookManager, StackTracePathResolverCache pathResolverCache,
                                        IMainWindowPopupWindowContext mainWindowPopupWindowContext,
                                        IActionManager actionManager,
                                        CandidatesNavigator candidatesNavigator, LinkNavigator linkNavigator)
        {
            myDocumentMarkupManager = documentMarkupManager;
            myLocks = locks;
            myTextControlManager = textControlManager;
            mySolution = solution;
            myOptions = options;
            myIdeDocumentFactory = ideDocumentFactory;
            myHookManager = hookManager;
            myPathResolverCache = pathResolverCache;
            myMainWindowPopupWindowContext = mainWindowPopupWindowContext;
            myActionManager = actionManager;
            myCandidatesNavigator = candidatesNavigator;
            myLinkNavigator = linkNavigator;
        }

        /// <summary>
        /// The parent element hosts the Avalon frame that contains the new text control; the
        /// returned session lives as long as that text control.
        /// </summary>
        public StackTraceSession CreateStackTraceSession(System.Windows.UIElement parent, Lifetime lifetime, string text,
                                                         ResultListManager resultListManager)
        {
            // The document holds the normalized text, not the text passed in.
            var document = CreateDocument(lifetime, text);

            // Read-only with line numbers, whitespace markers, zoom and the caret marker on the
            // scrollbar all off.
            var createTextControlParams = new CreateInPlaceTextControlParams(lifetime, document,
                                                                              myLocks.CreateAvalonFrame(parent))
                                          {
                                              ReadOnly = true,
                                              ShowLineNumbers = false,
                                              ShowWhiteSpaces = false,
                                              ZoomControl = false,
                                              ShowCaretPositionOnVerticalScrollBar = false
                                          };

            // Wrapping and the horizontal scrollbar are driven by the same option with opposite
            // values: WrapLines true gives WrapLongLines true and ShowHorizontalScrollbar false.
            // The flow holds for the lifetime.
            myOptions.WrapLines.FlowInto(lifetime, createTextControlParams.Preferences.WrapLongLines, b => b);
            myOptions.WrapLines.FlowInto(lifetime, createTextControlParams.Preferences.ShowHorizontalScrollbar, b => !b);

            var textControl = myTextControlManager.CreateTextControl<ITextControl>(createTextControlParams);
            // The session is bound to textControl.Lifetime rather than to the passed lifetime, so
            // it ends when the control is torn down.
            var session = new StackTraceSession(textControl.Lifetime, myLocks, textControl, myDocumentMarkupManager, mySolution, myOptions,
                                                parent, myHookManager, myPathResolverCache, myMainWindowPopupWindowContext, myActionManager,
                                                myCandidatesNavigator, myLinkNavigator);

            // Pushing immediately makes a new view the active one even before it receives focus.
            PushResultList(session, resultListManager, lifetime);
            PushActiveStackTraceTextControl(textControl, lifetime);
            // The change fires on both gaining and losing focus; the Value check ensures only
            // gaining focus re-pushes, so the last focused view wins.
            textControl.Window.IsFocused.Change.Advise_HasNew(lifetime, () =>
                                                                        {
                                                                            if (textControl.Window.IsFocused.Value)
                                                                            {
                                                                                PushResultList(session, resultListManager, lifetime);
                                                                                PushActiveStackTraceTextControl(textControl, lifetime);
                                                                            }
                                                                        });
            return session;
        }

        /// <summary>
        /// resultListManager may be null; the word-wrap property comes from the caller instead of
        /// StackTraceOptions.
        /// </summary>
        public StackTraceSession CreateStackTraceSessionWithoutNormalization(System.Windows.UIElement parent, Lifetime lifetime, string text,
                                                                             IProperty<bool> wordWrap, ResultListManager resultListManager = null)
        {
            var document = CreateDocumentWithoutNormalization(lifetime, text);

            // Unlike the normalized variant, the current line is not highlighted.
            var createTextControlParams = new CreateInPlaceTextControlParams(lifetime, document,
                                                                              myLocks.CreateAvalonFrame(parent))
                                          {
                                              ReadOnly = true,
                                              HighlightCurrentLine = false,
                                              ShowLineNumbers = false,
                                              ShowWhiteSpaces = false,
                                              ZoomControl = false,
                                              ShowCaretPositionOnVerticalScrollBar = false
                                          };

            // The caller's property drives the same inverse pair as the option does in the
            // normalized variant.
            wordWrap.FlowInto(lifetime, createTextControlParams.Preferences.WrapLongLines, b => b);
            wordWrap.FlowInto(lifetime, createTextControlParams.Preferences.ShowHorizontalScrollbar, b => !b);

            var textControl = myTextControlManager.CreateTextControl<ITextControl>(createTextControlParams);
            var session = new StackTraceSessionWithoutNormalization(textControl.Lifetime, myLocks, textControl, myDocumentMarkupManager,
                                                                    mySolution, myOptions, parent, myHookManager, myPathResolverCache,
                                                                    myMainWindowPopupWindowContext, myActionManager,
                                                                    myCandidatesNavigator, myLinkNavigator);

            // Without a manager, neither the result list nor its data rule is published, and no
            // focus handler is added for it.
            if (resultListManager != null)
            {
                PushResultList(session, resultListManager, lifetime);
                textControl.Window.IsFocused.Change.Advise_HasNew(lifetime,
                                                                  () =>
                                                                  {
                                                                      if (textControl.Window.IsFocused.Value)
                                                                          PushResultList(session, resultListManager, lifetime);
                                                                  });
            }
            // The text control is registered in every case, together with its own focus handler.
            PushActiveStackTraceTextControl(textControl, lifetime);
            textControl.Window.IsFocused.Change.Advise_HasNew(lifetime,
                                                              () =>
                                                              {
                                                                  if (textControl.Window.IsFocused.Value)
                                                                      PushActiveStackTraceTextControl(textControl, lifetime);
                                                              });
            return session;
        }

        /// <summary>
        /// Normalizes the text, then creates an in-memory document named with a random suffix so
        /// each view gets its own distinct document name. The modification callback always reports
        /// success.
        /// </summary>
        private IDocument CreateDocument(Lifetime lifetime, string text)
        {
            var normalize = StackTraceLexerUtil.Normalize(text);
            return
                myIdeDocumentFactory.CreateIdeDocumentFromText(lifetime, normalize,
                                                               "StackTraceExplorerEditor." + StringUtil.GenerateRandomName(),
                                                               document => new ModificationCookie(EnsureWritableResult.SUCCESS));
        }

        /// <summary>
        /// Same as CreateDocument without the normalization step.
        /// </summary>
        private IDocument CreateDocumentWithoutNormalization(Lifetime lifetime, string text)
        {
            return
                myIdeDocumentFactory.CreateIdeDocumentFromText(lifetime, text,
                                                               "StackTraceExplorerEditor." + StringUtil.GenerateRandomName(),
                                                               document => new ModificationCookie(EnsureWritableResult.SUCCESS));
        }

        /// <summary>
        /// Replaces whatever result list was published before: terminating the old definition
        /// withdraws that session's list and data rule. The new one publishes this session and
        /// exposes it as the navigate-occurrence provider.
        /// </summary>
        private void PushResultList(StackTraceSession session, ResultListManager resultListManager, Lifetime lifetime)
        {
            if (myListLifetimeDefinition != null)
                myListLifetimeDefinition.Terminate();

            // Nested under the session's lifetime, so the registration also ends when the view
            // goes away, even if nothing replaces it.
            myListLifetimeDefinition = DataFlow.Lifetimes.Define(lifetime);
            resultListManager.PublishResultList(myListLifetimeDefinition, session);
            Shell.Instance.GetComponent<DataContexts>().RegisterDataRule(myListLifetimeDefinition.Lifetime,
                                                                         "StackTraceSession as an Occurrence Provider",
                                                                         TreeModelBrowser.NAVIGATE_OCCURRENCE_PROVIDER, context => session);
        }

        /// <summary>
        /// Follows the same replace-then-register pattern as PushResultList, for the
        /// ACTIVE_STACK_TRACE_TEXT_CONTROL data rule.
        /// </summary>
        private void PushActiveStackTraceTextControl(ITextControl textControl, Lifetime lifetime)
        {
            if (myTextControlActivationLifetimeDefinition != null)
                myTextControlActivationLifetimeDefinition.Terminate();

            myTextControlActivationLifetimeDefinition = DataFlow.Lifetimes.Define(lifetime);
            Shell.Instance.GetComponent<DataContexts>().RegisterDataRule(myTextControlActivationLifetimeDefinition.Lifetime,
                                                                         "Active StackTrace TextControl", StackTraceManager.ACTIVE_STACK_TRACE_TEXT_CONTROL, context => textControl);
        }

        /// <summary>
        /// Shared by all sessions from this factory; null until the first push.
        /// </summary>
        private LifetimeDefinition myListLifetimeDefinition;
        private LifetimeDefinition myTextControlActivationLifetimeDefinition;
    }
}
