/*
 * Hosts the pages of a refactoring workflow in a dialog with a heading, a content panel and a
 * footer of Back, Next and Cancel buttons. The host assigns a page to Content; a change handler
 * picks the page's view and sizes the window to fit it. RunningTaskExecutor is non-null only while
 * a background task created by CreateTaskExecutor runs. While it runs, the footer swaps the
 * buttons for a progress bar and Continue stays disabled. All properties, subscriptions and the
 * workflow executer belong to one lifetime that ends with the form, and they must exist before
 * InitControls and InitDataFlow wire handlers to them.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Fonts;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.CrossFramework;
using JetBrains.Application.UI.Help;
using JetBrains.Application.UI.Progress;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.Validation;
using JetBrains.DataFlow;
using JetBrains.DataFlow.StandardPreconditions;
using JetBrains.DocumentModel;
using JetBrains.Interop.WinApi;
using JetBrains.Platform.RdFramework;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Threading;
using JetBrains.UI.Components;
using JetBrains.UI.Controls;
using JetBrains.UI.Controls.Utils;
using JetBrains.UI.RichText;
using JetBrains.UI.Settings;
using JetBrains.UI.SrcView.Progress;
using JetBrains.UI.StdApplicationUI;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class RefactoringWizardForm : OwnedForm
  {
    /// <summary>
    /// Follows the current page's ContinueEnabled through a cascading binding set up in
    /// InitDataFlow, and reads false when Content is null.
    /// </summary>
    [NotNull]
    private readonly Property<bool> ContentContinueEnabled;

    /// <summary>
    /// Lifetime tied to the WinForms form; everything created in the constructor is registered here
    /// and released when the form goes away.
    /// </summary>
    private readonly Lifetime DisposablesGlobal;
    private BorderedPanel myBorderedBottom;
    private BorderedPanel myBorderedTop;
    private Button myBtnBack;
    private Button myBtnCancel;
    private Button myBtnContinue;
    private CheckBox myCheckBoxOpenFiles;
    private Panel myGridBody;
    private TableLayoutPanelColored myGridNavigation;
    private RichTextHeading myHeading;
    /// <summary>
    /// Backing field for IsBusy; write it only through the property so validators and the Continue
    /// button are refreshed.
    /// </summary>
    private bool myIsBusy;
    private Panel myPanelContent;
    private TaskProgressControl myProgress;
    private readonly IRefactoringWorkflow myWorkflow;
    private readonly FormValidators myFormValidators;
    private readonly HelpSystem myHelpSystem;
    private readonly IUIApplication myEnvironment;
    private Control myContent;

    /// <summary>
    /// Token that makes RunningTaskExecutor read-only to outside callers; only code holding it,
    /// inside this class, can set the value.
    /// </summary>
    private static readonly ReadonlyToken ourReadonly = new ReadonlyToken("RefactoringWizardForm");


    /// <summary>
    /// Creates a new refactoring's wizard window.
    /// </summary>
    /// <param name="executer">Refactoring task.</param>
    /// <param name="themeManager">Current theme.</param>
    /// <param name="documentSettings">Do files need to be opened after modification.</param>
    /// <param name="environment">UI application whose main window owns this window.</param>
    public RefactoringWizardForm([NotNull] WorkflowExecuter executer, [NotNull] ITheming themeManager, [NotNull] FormValidators formValidators, [NotNull] HelpSystem helpSystem,
                                 [NotNull] DocumentSettings documentSettings, [NotNull] IUIApplication environment)
      : base(environment.MainWindow.TryGetActiveWindow())
    {
      myEnvironment = environment;
      myWorkflow = executer.Workflow;
      myFormValidators = formValidators;
      myHelpSystem = helpSystem;
      DisposablesGlobal = this.DefineWinFormsLifetime().AssertEverTerminated("RefactoringWizardForm");
      // Registered on the form's lifetime, so activation goes back to the owner window when the
      // form closes.
      DisposablesGlobal.AddAction(FocusMainWindow); // make sure main window is focused again
      
      // Null while idle; writes are restricted to the creating thread and to holders of
      // ourReadonly.
      RunningTaskExecutor = new Property<RefactoringsTaskExecutor>(DisposablesGlobal, nameof(RunningTaskExecutor), null)
        .EnsureThisThread().EnsureReadonly(ourReadonly);

      // Created before InitControls and InitDataFlow, because those methods bind handlers to these
      // properties.
      ContentContinueEnabled = new Property<bool>(DisposablesGlobal, nameof(ContentContinueEnabled));
      Content = new Property<IRefactoringPage>(DisposablesGlobal, nameof(Content));

      // The workflow executer is disposed together with the form.
      DisposablesGlobal.AddDispose(executer);

      // Controls must exist before InitDataFlow, whose handlers touch them immediately.
      InitControls(DisposablesGlobal, documentSettings, formValidators);
      InitDataFlow(DisposablesGlobal);
      themeManager.ColorThemeChanged.Advise(DisposablesGlobal, ApplyColorTheme);
    }

    [NotNull] public readonly Property<IRefactoringPage> Content;
    [NotNull] public readonly IProperty<RefactoringsTaskExecutor> RunningTaskExecutor;

    /// <summary>
    /// Starts at 655x185 and is recomputed by ResetSize; it is copied into MinimumSize only once
    /// the form is visible, so early layout does not fix the window size.
    /// </summary>
    private Size myMinimumSize = new Size(655, 185);

    /// <summary>
    /// Read from the current theme on every use, so these colors follow theme changes.
    /// </summary>
    private Color FooterBackground => myEnvironment.Theming.GetCurrentColorTheme().GetGDIColor(ThemeColor.DialogFooterBackground);
    private Color FooterForeground => myEnvironment.Theming.GetCurrentColorTheme().GetGDIColor(ThemeColor.DialogFooterForeground);

    public bool HasBack
    {
      // The progress panel handler also sets this visibility whenever a task starts or ends.
      get => myBtnBack.Visible;
      set => myBtnBack.Visible = value;
    }

    public bool IsBusy
    {
      get => myIsBusy;
      // Changing busy state re-runs form validation and then recomputes whether Continue is
      // enabled.
      set
      {
        myIsBusy = value;
        myFormValidators.GetOrCreate(this).Update();
        UpdateContinueButton();
      }
    }

    public bool ShowKeepModifiedFilesOpen
    {
      get => myCheckBoxOpenFiles.Visible;
      set => myCheckBoxOpenFiles.Visible = value;
    }


    ///<summary>
    ///  Create background Task executor associated with this window
    ///</summary>
    public ITaskExecutor CreateTaskExecutor(TaskThreadAffinity threading)
    {
      // Only one background task at a time: a second call while RunningTaskExecutor is set throws
      // instead of replacing it.
      if (RunningTaskExecutor.Value != null)
        throw new InvalidOperationException($"Cannot start a new refactoring workflow task while another one is still running.");

      // The executor calls back into CreateTaskExecutor_AttachUi to route its progress into the
      // footer.
      var executor = new RefactoringsTaskExecutor(threading, CreateTaskExecutor_AttachUi);
      // Bound to the executor's own lifetime, so the property returns to null when that lifetime
      // ends, which hides the progress panel and re-enables Continue.
      RunningTaskExecutor.SetValue(executor.DisposablesGlobal, executor, ourReadonly);
      return executor;
    }

    /// <summary>
    /// Raised by the Back button; exceptions thrown by handlers are logged and the dialog stays
    /// open.
    /// </summary>
    public event EventHandler BackClicked;

    public event EventHandler ContinueClicked;

    /// <summary>
    /// Recolors only the footer parts; the top border uses fixed system colors. Invalidate(true)
    /// also repaints the child controls.
    /// </summary>
    private void ApplyColorTheme()
    {
      myGridNavigation.FillColor = FooterBackground;
      myCheckBoxOpenFiles.ForeColor = FooterForeground;
      myProgress.ForeColor = FooterForeground;
      myProgress.FillColor.Value = FooterBackground;
      myBorderedBottom.FillColor = FooterBackground;
      myCheckBoxOpenFiles.BackColor = FooterBackground;
      Invalidate(true);
    }

    /// <summary>
    /// After sizing, moves focus to the first tab stop inside the content panel.
    /// </summary>
    private void ResetSizeAndSelectNextControl(bool addContent)
    {
      ResetSize(addContent);
      SelectNextControl(myPanelContent, true, true, true, false);
    }

    /// <summary>
    /// Sizes the client area to the page's preferred size plus the heading and footer. Example:
    /// content 400x200 with 5px margins gives 410x210; a body of 300x100 gives height 310 and width
    /// max(410, 300, 655) = 655. The body is measured before the content is added, so bodySize
    /// covers only the heading, footer and empty panel.
    /// </summary>
    private void ResetSize(bool addContent)
    {
      var contentSize = myContent != null ? myContent.PreferredSize : Size.Empty;
      var contentMinSize = myContent != null ? myContent.MinimumSize : Size.Empty;
      var contentWidthWithMargins = contentSize.Width + myPanelContent.Margin.Horizontal;
      var contentHeightWithMargins = contentSize.Height + myPanelContent.Margin.Vertical;
      // Forces layout so that PreferredSize reflects the current heading text and footer.
      myGridBody.PerformLayout();
      var bodySize = myGridBody.PreferredSize;

      if (myContent != null)
      {
        myContent.Dock = DockStyle.Fill;
        // Only the first call for a page adds the control; OnShown calls again with false because
        // the control is already in the panel.
        if (addContent)
          myPanelContent.Controls.Add(myContent);
      }

      // Height of the title bar and borders. MinimumSize is an outer size, while the other values
      // here are client sizes.
      var clientDelta = Bounds.Height - ClientSize.Height;
      // If the page sets no MinimumSize, its preferred height becomes the minimum content height.
      var minContentHeight = contentMinSize.IsEmpty ? contentHeightWithMargins : contentMinSize.Height + myPanelContent.Margin.Vertical;
      myMinimumSize = new Size(MinimumSize.Width,
                               clientDelta + bodySize.Height + minContentHeight);
      if (Visible)
        MinimumSize = myMinimumSize;

      var newHeight = contentHeightWithMargins + bodySize.Height;
      var newWidth = Math.Max(Math.Max(contentWidthWithMargins, bodySize.Width), myMinimumSize.Width);
      ClientSize = new Size(newWidth, newHeight);
      var rect = new Rectangle(Location, Size);
      // Moves the window so it fits the working area of its screen, keeping its size.
      Bounds = Rects.AlignWithinNoResize(rect, Screen.GetWorkingArea(this));
    }

    /// <summary>
    /// Empties the content panel first, so a null page leaves it blank. Otherwise it takes one of
    /// two paths: an RD view model shown directly, or a generic page whose view is found by probing
    /// its interfaces.
    /// </summary>
    private void ContentChanged_Presentation(PropertyChangedEventArgs<IRefactoringPage> args)
    {
      if (IsDisposed) return;

      myPanelContent.Controls.Clear();

      var page = args.New;
      if (page == null) return;

      var content = (EitherControl) null;
      if (page is SingleRefactoringPageWithRdViewModel singlePage)
      {
        // Old-style Rider-like dialog using flat RD model instead of MVVM
        var pageModel = singlePage.RdModel;
        myHeading.Title = pageModel.Title;
        myHeading.Body = pageModel.Description;

        // Binds the model only once, to the workflow executer's lifetime. The binding therefore
        // outlives this page and is not repeated when the page is shown again after Back.
        if (!pageModel.IsBound)
        {
          var localProtocolStub = new LocalProtocolStub(myEnvironment.ShellLocks);
          pageModel.Identify(localProtocolStub.Identities);
          pageModel.Bind(myWorkflow.WorkflowExecuterLifetime, localProtocolStub, "LocalProtocolStub.ConflictsPageControl");
        }

        content = new EitherControl(pageModel);
      }
      else
      {
        // Generic ways for Control/MVVM object/MVVM RD model.
        
        if (page is IRefactoringPageWithView view)
          content = view.View;
        
        if (content == null && page is IRefactoringPageWithViewModel viewModel)
          content = new EitherControl(viewModel.Model);

        if (content == null && page is IRefactoringPageWithRdModel rdModel && rdModel.RdModel != null)
          content = new EitherControl(rdModel.RdModel);

        // Leaves the panel empty and keeps the previous heading text and the previous value of
        // myContent.
        if (content == null)
          return; // The wizard step does not have a UI process

        myHeading.Title = page.Title;
        myHeading.Body = page.Description;
      }

      myContent = content;

      ResetSizeAndSelectNextControl(true);
    }

    protected override void OnShown(EventArgs e)
    {
      // Sizes again now that the window has a real handle and measurements, then applies the
      // minimum size that ResetSize held back while the form was hidden.
      if (myContent != null)
      {
        // Redo this now, now we've got an actual window size
        ResetSizeAndSelectNextControl(false);
      }
      MinimumSize = myMinimumSize;
      base.OnShown(e);
    }

    /// <summary>
    /// Must run on the UI dispatcher. It streams the task's fraction and step name into the footer
    /// progress control until the given lifetime ends, and returns this form's window handle.
    /// </summary>
    private IntPtr CreateTaskExecutor_AttachUi(Lifetime lifetime, IProgressIndicatorModel indicator)
    {
      myEnvironment.Threading.Dispatcher.AssertAccess();
      
      indicator.Fraction.FlowInto(lifetime, myProgress.Fraction);
      indicator.StepName.FlowInto(lifetime, myProgress.ItemText);
      return Handle;
    }

    private void InitControls(Lifetime lifetime, [NotNull] DocumentSettings documentsettings, [NotNull] FormValidators formValidators)
    {
      myGridBody = new Panel();
      // Registers load and save of the window position on the form lifetime; the position is
      // restored right away.
      InitControls_LoadSaveLocationSettings(lifetime, OwnerWindow, myEnvironment.Settings);

      myGridNavigation = new TableLayoutPanelColored(FooterBackground, myEnvironment);
      myHeading = new RichTextHeading(myEnvironment);
      myPanelContent = new Panel();
      myCheckBoxOpenFiles = new CheckBox {ForeColor = FooterForeground};
      myBtnCancel = new Button();
      myBtnContinue = new Button();
      myBtnBack = new Button();
      myProgress = new TaskProgressControl(myEnvironment, false) {ForeColor = FooterForeground};
      myBorderedTop = new BorderedPanel(myEnvironment);
      myBorderedBottom = new BorderedPanel(myEnvironment);

      HelpButton = true;

      // The heading may use at most half of the owner screen's working area in each direction, for
      // example 960x520 on a 1920x1040 area.
      var screenSize = Screen.FromHandle(OwnerWindow.Handle).WorkingArea.Size;
      var headingMaximumWidthAndHeight = new Size(screenSize.Width / 2, screenSize.Height / 2);
      // Layout is suspended on every container until the block ends, so the whole tree is laid out
      // once instead of after each property change.
      using (new LayoutSuspender(myBorderedTop))
      using (new LayoutSuspender(myBorderedBottom))
      using (new LayoutSuspender(myHeading))
      using (new LayoutSuspender(myProgress))
      using (new LayoutSuspender(myGridNavigation))
      using (new LayoutSuspender(myGridBody))
      using (new LayoutSuspender(this))
      {
        //
        // myHeading
        //
        myHeading.TabIndex =
          0;
        myHeading.Name =
          nameof(myHeading);
        myHeading.MaximumSize =
          headingMaximumWidthAndHeight;
        //
        // myPanelContent
        //
        myPanelContent.Name =
          nameof(myPanelContent);
        myPanelContent.TabIndex =
          1;
        myPanelContent.Dock = DockStyle.Fill;
        myPanelContent.Margin = new Padding(5);
        myPanelContent.Padding = new Padding(5);
        //
        // myProgress
        //
        myProgress.Visible = false;
        myProgress.Enabled = false;
        myProgress.Dock = DockStyle.Fill;
        myProgress.Margin = new Padding(2, 6, 7, 2);
        myProgress.FillColor.Value = FooterBackground;

        //
        // myBorderedTop
        //
        myBorderedTop.FillColor = SystemColors.ControlLightLight;
        myBorderedTop.BorderColor = SystemColors.ControlDark;
        myBorderedTop.BorderWidth = new Padding(0, 0, 0, 1);
        myBorderedTop.Padding = new Padding(0, 0, 0, 1);
        myBorderedTop.Controls.Add(myHeading);

        //
        // myBorderedBottom
        //
        myBorderedBottom.FillColor = FooterBackground;
        myBorderedBottom.BorderColor = SystemColors.ControlDark;
        myBorderedBottom.BorderWidth = new Padding(0, 1, 0, 0);
        myBorderedBottom.Padding = new Padding(5);
        myBorderedBottom.Controls.Add(myGridNavigation);

        //
        // myGridNavigation
        //
        myGridNavigation.RowCount = 1;
        myGridNavigation.ColumnCount = 5;
        myGridNavigation.RowStyles.Insert(0,
                                          new RowStyle(SizeType.AutoSize));
        myGridNavigation.ColumnStyles.Insert(0,
                                             new ColumnStyle(SizeType.Percent, 100F));
        myGridNavigation.ColumnStyles.Insert(1,
                                             new ColumnStyle(SizeType.AutoSize));
        myGridNavigation.ColumnStyles.Insert(2,
                                             new ColumnStyle(SizeType.AutoSize));
        myGridNavigation.ColumnStyles.Insert(3,
                                             new ColumnStyle(SizeType.AutoSize));
        myGridNavigation.Padding =
          new Padding(5, 0, 5, 0);
        myGridNavigation.TabIndex =
          8;
        myGridNavigation.Anchor =
          AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        myGridNavigation.Controls.Add(myCheckBoxOpenFiles,
                                      0,
                                      0);
        // Shares cell (0,0) with the checkbox; the progress visibility handler shows exactly one
        // of them at a time.
        myGridNavigation.Controls.Add(myProgress,
                                      0,
                                      0);
        myGridNavigation.Controls.Add(myBtnBack,
                                      1,
                                      0);
        myGridNavigation.Controls.Add(myBtnContinue,
                                      2,
                                      0);
        myGridNavigation.Controls.Add(myBtnCancel,
                                      3,
                                      0);

        //
        // myGridBody
        //
        myGridBody.Dock = DockStyle.Fill;
        myGridBody.AutoSize =
          true;
        myGridBody.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        myGridBody.Padding = new Padding(0);
        myGridBody.TabIndex =
          1;
        myGridBody.Margin =
          new Padding(0);
        myBorderedTop.Dock =
          DockStyle.Top;
        myBorderedBottom.Dock =
          DockStyle.Bottom;
        // The Fill panel is added first, so WinForms docks it last and it receives the space left
        // between the top and bottom panels.
        myGridBody.Controls.Add(myPanelContent);
        myGridBody.Controls.Add(myBorderedTop);
        myGridBody.Controls.Add(myBorderedBottom);

        //
        // myCheckBoxOpenFiles
        //
        myCheckBoxOpenFiles.Name =
          "myCheckBoxOpenFiles";
        myCheckBoxOpenFiles.TabIndex =
          2;
        myCheckBoxOpenFiles.Text =
          "To enable &Undo, open all files with changes for editing";
        myCheckBoxOpenFiles.AutoSize =
          true;
        myCheckBoxOpenFiles.Dock = DockStyle.Fill;
        myCheckBoxOpenFiles.Margin = new Padding(2);
        myCheckBoxOpenFiles.Padding =
          new Padding(0);
        myCheckBoxOpenFiles.Anchor =
          AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        myCheckBoxOpenFiles.BackColor = FooterBackground;
        //
        // myBtnCancel
        //
        myBtnCancel.DialogResult = DialogResult.Cancel;
        myBtnCancel.Name =
          nameof(myBtnCancel);
        // One size and one margin are shared by all three footer buttons.
        var buttonSize = new Size(75, 23);
        var buttonMargin = new Padding(2, 5, 2, 5);
        myBtnCancel.Size = buttonSize;
        myBtnCancel.TabIndex =
          5;
        myBtnCancel.Text = "Cancel";
        myBtnCancel.Click += myBtnCancel_Click;
        myBtnCancel.Margin =
          buttonMargin;
        myBtnCancel.Padding =
          new Padding(0);
        //
        // myBtnContinue
        //
        myBtnContinue.Name =
          nameof(myBtnContinue);
        myBtnContinue.Size =
          buttonSize;
        myBtnContinue.TabIndex =
          4;
        myBtnContinue.Text = "&Next >";
        myBtnContinue.Click += myContinueButton_Click;
        myBtnContinue.Margin =
          buttonMargin;
        myBtnContinue.Padding =
          new Padding(0);
        //
        // myBtnBack
        //
        myBtnBack.Name =
          nameof(myBtnBack);
        myBtnBack.Size = buttonSize;
        myBtnBack.TabIndex =
          3;
        myBtnBack.Text = "< &Back";
        myBtnBack.Click += myBackButton_Click;
        myBtnBack.Margin =
          buttonMargin;
        myBtnBack.Padding =
          new Padding(0);

        //
        // MyForm
        //
        AcceptButton =
          myBtnContinue;
        Padding =
          new Padding(0);
        Margin =
          new Padding(0);
        TabIndex =
          0;
        CancelButton =
          myBtnCancel;
        // Starts at the initial 655x185 until the first page is sized.
        Size = MinimumSize = myMinimumSize;
        Controls.Add(myGridBody);
        MaximizeBox =
          false;
        MinimizeBox =
          false;
        Name =
          nameof(RefactoringWizardForm);
        SizeGripStyle =
          SizeGripStyle.Hide;
        // Manual, because the position comes from the stored settings restored above.
        StartPosition = FormStartPosition.Manual;
        Text = myEnvironment.WindowBranding.MakeWindowCaption("Refactor");
        ShowInTaskbar =
          false;

        // Under the test shell the rest is skipped: validator hooks, the Undo checkbox setting,
        // the icon, activation revalidation and font scaling are never wired.
        if (Shell.Instance.IsTestShell) return;

        // Any change in validation severity re-evaluates the Continue button.
        formValidators.GetOrCreate(this).SeverityChanged += (_, __) => UpdateContinueButton();

        var settingsstore = myWorkflow.Solution.GetSettingsStore();
        // The checkbox mirrors a solution-level setting; the handler writes back only when the
        // value differs from the stored one.
        myCheckBoxOpenFiles.Checked = documentsettings.GetOpenDocumentAfterModification(settingsstore);
        myCheckBoxOpenFiles.CheckedChanged += (o, args) =>
        {
          if (documentsettings.GetOpenDocumentAfterModification(settingsstore) != myCheckBoxOpenFiles.Checked)
            documentsettings.SetOpenDocumentAfterModification(settingsstore, myCheckBoxOpenFiles.Checked);
        };

        myEnvironment.WindowBranding.SetIcon(this);

        // When the application becomes active again and the window handle exists, validation is
        // re-run so it reflects changes made elsewhere.
        myEnvironment.IsApplicationActive.Change.Advise_NoAcknowledgement(lifetime, () =>
        {
          if (myEnvironment.IsApplicationActive.Value && IsHandleCreated)
            formValidators.GetOrCreate(this).Update();
        });

        Shell.Instance.GetComponent<FontsManager>().AllowFormAutoScaling(this);
      }
    }

    /// <summary>
    /// The first bracket action runs now and the second runs when the lifetime ends. The position
    /// is stored relative to the owner window and clamped into its screen's working area. Example:
    /// working area (0,0)-(1920,1040) with stored point (-50,2000) gives (0,1040). The origin may
    /// sit on the right or bottom edge; ResetSize later moves the whole window inside.
    /// </summary>
    private void InitControls_LoadSaveLocationSettings([NotNull] Lifetime lifetime, [NotNull] IWin32Window owner, [NotNull] ISettingsStore settingsstore)
    {
      if (lifetime == null)
        throw new ArgumentNullException(nameof(lifetime));
      if (owner == null)
        throw new ArgumentNullException(nameof(owner));
      if (settingsstore == null)
        throw new ArgumentNullException(nameof(settingsstore));

      lifetime.AddBracket(
        () =>
        {
          var point = settingsstore.BindToContextTransient(ContextRange.ApplicationWide).GetValue((RefactoringWizardWindowSettings s) => s.Location).ToScreen(owner).ToWinFormsPoint96();
          // Uses the owner's screen while its handle is still a window; otherwise it uses the
          // screen containing the stored point.
          Screen screen = User32Dll.Helpers.IsWindow(owner.Handle) ? Screen.FromHandle(owner.Handle) : Screen.FromPoint(point);
          var dockRect = screen.WorkingArea;
          if (point.X < dockRect.Left)
            point.X = dockRect.Left;
          if (point.X > dockRect.Right)
            point.X = dockRect.Right;
          if (point.Y < dockRect.Top)
            point.Y = dockRect.Top;
          if (point.Y > dockRect.Bottom)
            point.Y = dockRect.Bottom;
          Location = point;
        },
        () =>
        {
          var point = Location;
          var relativeLocation = PointRelativeToMainWindow.FromScreen(point.ToAvalonPoint96(), owner);
          settingsstore.BindToContextTransient(ContextRange.ApplicationWide)
            .SetValue((RefactoringWizardWindowSettings s) => s.Location, relativeLocation);
        });
    }

    private void InitDataFlow(Lifetime lifetime)
    {
      InitDataFlow_ProgressPanelVisibility(lifetime);

      // When Content is null, ContentContinueEnabled falls back to false.
      PropertyBinding.CreateCascading(lifetime, Content, r => r.ContinueEnabled, PropertyBinding.False, ContentContinueEnabled);

      Content.Change.Advise_HasNew(lifetime, ContentChanged_Presentation);
      ContentContinueEnabled.Change.Advise(lifetime, UpdateContinueButton);
      // Continue is also recomputed whenever a task starts or finishes.
      RunningTaskExecutor.Change.Advise(lifetime, UpdateContinueButton);
    }

    private void InitDataFlow_ProgressPanelVisibility(Lifetime lifetime)
    {
      // Visibility changes are grouped with a 0.1 second delay, so very short tasks do not flicker
      // the footer.
      var outgoing = myEnvironment.Threading.GroupingEvents[Rgc.Invariant]
                                  .CreateEvent(lifetime, "RefactoringWizardForm::ProgressPanelVisibility",
                                               TimeSpan.FromSeconds(0.1), null);
      var isProgressPanelVisible = new Property<bool>(lifetime, "IsProgressPanelVisible");
      RunningTaskExecutor.MakeFlag_NotNull(lifetime).FlowInto_Grouped(lifetime, isProgressPanelVisible, outgoing);
      // A Content change fires the outgoing signal directly, so visibility catches up at once when
      // the page switches instead of after the delay.
      Content.Change.FlowInto(lifetime, outgoing.Outgoing);
      isProgressPanelVisible.Change.Advise_HasNew(lifetime, args =>
      {
        var panelVisible = args.New;
        // Swaps the footer: during a task the progress bar replaces the checkbox, Back and Next,
        // and the page is disabled. Cancel stays usable.
        using (new LayoutSuspender(myGridNavigation, false, true))
        {
          myProgress.Visible = panelVisible;
          myProgress.Enabled = panelVisible;
          myCheckBoxOpenFiles.Enabled = !panelVisible;
          myCheckBoxOpenFiles.Visible = !panelVisible;
          myPanelContent.Enabled = !panelVisible;
          myBtnContinue.Enabled = !panelVisible;
          myBtnContinue.Visible = !panelVisible;
          myBtnBack.Enabled = !panelVisible;
          myBtnBack.Visible = !panelVisible;

          // Runs after the direct Enabled writes so the usual rules decide Continue's final state;
          // the footer contents then change, so the window is sized again.
          UpdateContinueButton();
          ResetSize(false);
        }
      });
    }

    private void myBackButton_Click(object sender, EventArgs e)
    {
      try
      {
        BackClicked?.Invoke(this, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    /// <summary>
    /// Disables Cancel against repeated clicks. With no task running, the dialog closes at once.
    /// Otherwise the close is subscribed first and cancellation is requested after, so a task that
    /// clears synchronously is not missed. The close is posted to the dispatcher instead of running
    /// inside the property change notification.
    /// </summary>
    private void myBtnCancel_Click(object sender, EventArgs e)
    {
      try
      {
        myBtnCancel.Enabled = false;
        if (RunningTaskExecutor.Value == null)
        {
          // No background task running, just close the form
          DialogResult = DialogResult.Cancel;
          Close();
        }
        else
        {
          RunningTaskExecutor.Change.Advise_FallingFront(DisposablesGlobal, () =>
            JetDispatcher.CurrentDispatcher.BeginInvoke("RWF::Close", () =>
            {
              DialogResult = DialogResult.Cancel;
              Close(); 
            }));
          RunningTaskExecutor.Value.ProgressIndicator.IsCanceled.Value = true;
        }
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    private void myContinueButton_Click(object sender, EventArgs e)
    {
      try
      {
        ContinueClicked?.Invoke(this, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    /// <summary>
    /// Continue is enabled only when the form is not busy, no task runs, validation is at most
    /// Warning and the page allows it. For example, a single Error-level validator disables it.
    /// </summary>
    private void UpdateContinueButton()
    {
      myBtnContinue.Enabled = !IsBusy
                              && RunningTaskExecutor.Value == null
                              && myFormValidators.GetOrCreate(this).Severity <= ValidatorSeverity.Warning
                              && ContentContinueEnabled.Value;
    }

    protected override void OnActivated(EventArgs e)
    {
      try
      {
        base.OnActivated(e);

        // Observed exception when the main shell is shut down while Rename UI is shown, and we can arrive here on process shutdown.
        // Barring a better way, just check for disposal before posting an event to a now-dead main window thread.
        if (IsDisposed || DisposablesGlobal.IsTerminated)
          return;

        // Focus is queued 0.1 seconds later and bound to the form lifetime, so it is dropped if
        // the form closes first.
        myEnvironment.Threading
                     .QueueAt(DisposablesGlobal, "RWF.SetFocus", TimeSpan.FromSeconds(0.1),
                              () =>
                              {
                                // If we have already focused a control, don't steal back focus
                                if (!ContainsFocus) Focus();
                              });
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    protected override void OnHelpButtonClicked(System.ComponentModel.CancelEventArgs e)
    {
      // A workflow without a help keyword falls back to the general refactorings index.
      var helpKeyword = myWorkflow.HelpKeyword;
      if (string.IsNullOrEmpty(helpKeyword))
        helpKeyword = "Refactorings__Index";
      myHelpSystem.ShowHelp(helpKeyword, HelpSystem.HelpKind.Default);
    }

    private unsafe void FocusMainWindow()
    {
      // Runs when the form lifetime ends; with no owner window it does nothing.
      var windowHandle = OwnerWindow?.Handle ?? IntPtr.Zero; 
      if (windowHandle != IntPtr.Zero)
        User32Dll.SetActiveWindow((void*) windowHandle);
    }

    /// <summary>
    /// Adapter for the theme-changed signal, which passes a bool; the value is ignored and the
    /// footer is recolored from the current theme.
    /// </summary>
    private void ApplyColorTheme(bool x)
    {
      ApplyColorTheme();
    }
  }
}
