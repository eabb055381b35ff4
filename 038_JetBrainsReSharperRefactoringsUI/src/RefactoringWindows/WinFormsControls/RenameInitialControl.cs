/*
 * A WinForms rename page is shown inside a WPF view. It holds a name editor with completion,
 * optional checkboxes and scope radio buttons taken from the Rd model, and a search-in-text
 * checkbox. The model is bound to a local protocol stub for the view model's lifetime, and most
 * controls write their state straight into its properties. The chosen search scope is written only
 * when the view model commits. Validators reject a name that is unchanged or invalid.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.Validation;
using JetBrains.DataFlow;
using JetBrains.Metadata.Reader.API;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.ReSharper.Feature.Services.Validators;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Parsing;
using JetBrains.ReSharper.Refactorings.Rename;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.SrcView.Automation;
using JetBrains.UI.Validation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  /// <summary>
  /// Wraps the WinForms control in an EitherControl so a WPF view can host it.
  /// </summary>
  [View]
  public class RenameInitialViewControl : ViewControl<RenameInitialViewModel>
  {
    protected override System.Windows.UIElement OnRenderView(Lifetime lifetime, RenameInitialViewModel automation)
    {
      return new EitherControl(new RenameInitialControl(automation.ViewModel, automation.Model));
    }
  }

  public class RenameInitialControl : SafeTableLayoutPanel, IValidatorProvider
  {
    private readonly RenameInitialControlViewModel myViewModel;

    [TextIsValidNewName("This isn't a valid identifier name", ValidatorSeverity.Error, "Element")]
    private readonly NameCompletionEdit myEditboxName;
    private CheckBox mySearchTextCheckbox;
    private Label myTitleLabel;
    private readonly RenameWorkflow myWorkflow;
    /// <summary>
    /// Running tab index, advanced as GetAdditionalControls adds each control.
    /// </summary>
    private int myAdditionalControlTabIndex;
    private readonly JetBrains.Rider.Model.Refactorings.RenameInitialPage myModel;


    public RenameInitialControl(RenameInitialControlViewModel viewModel, JetBrains.Rider.Model.Refactorings.RenameInitialPage rdModel)
      : base(viewModel.Workflow.Environment)
    {
      myViewModel = viewModel;
      myModel = rdModel;
      var lifetime = viewModel.Lifetime;
      myWorkflow = viewModel.Workflow;


      // The Rd model gets identities and is bound to a local stub before any of its properties are
      // read or written. The binding ends with the view model's lifetime.
      var localProtocol = new LocalProtocolStub(Environment.ShellLocks);
      viewModel.RdModel.Identify( localProtocol.Identities);
      viewModel.RdModel.Bind(viewModel.Lifetime, localProtocol, "LocalProtocolStub.RenameInitialControl");

      var file = myWorkflow.DataModel.PrimaryNamingPolicyProvider.SourceFile;
      var editComponents = myWorkflow.GetComponent<CompletionPickerEditComponents>();
      myEditboxName = new NameCompletionEdit(myWorkflow.Solution, file, editComponents);
      myEditboxName.SetProperties(myModel.NewName.Value, viewModel.Roots, viewModel.Policy, myWorkflow.DataModel.LanguageType);
      // Each edit of the name text is pushed into NewName until the lifetime ends.
      myEditboxName.Text.FlowInto(lifetime, myModel.NewName);
      // Must run after the name editor exists, because it lays that editor out. It must also run
      // before the checkbox setup below, because it creates mySearchTextCheckbox.
      InitializeComponent();

      mySearchTextCheckbox.Checked = myModel.SearchText.Value;
      mySearchTextCheckbox.CheckedChanged += (sender, args) =>
      {
        myModel.SearchText.Value = mySearchTextCheckbox.Checked;
      };

      // Once the view model signals that it is initialized, WinForms is asked to select the next
      // control in tab order after the name editor.
      viewModel.InitializedSignal.Advise(lifetime, () => SelectNextControl(myEditboxName, true, true, false, false));
    }


    /// <summary>
    /// Creates the checkbox from the property's current value. After that, changes go one way only,
    /// from checkbox to property.
    /// </summary>
    void AddCheckBox(List<Control> list, IRdProperty<bool> property, string name, string text)
    {
      var checkBox = new CheckBox
      {
        Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top,
        Name = name,
        Text = text,
        AutoSize = true,
        Checked = property.Value,
        TabIndex = myAdditionalControlTabIndex
      };
      checkBox.CheckedChanged += delegate(object owner, System.EventArgs args)
      {
        property.Value = checkBox.Checked;
      };
      list.Add(checkBox);
    }

    /// <summary>
    /// Builds the extra controls in order: dynamic usages, structural usages, rename file, then a
    /// scope label with one radio button per scope. For example, SearchingAndStructural adds both
    /// usage checkboxes, while Searching adds only the dynamic one.
    /// </summary>
    IList<Control> GetAdditionalControls()
    {
      myAdditionalControlTabIndex = myEditboxName.TabIndex + 1;
      var list = new List<Control>();
      if (myModel.FindDynamicAndStructuralUsagesAvailable == Rider.Model.Refactorings.DynamicSearchType.Searching ||
          myModel.FindDynamicAndStructuralUsagesAvailable == Rider.Model.Refactorings.DynamicSearchType.SearchingAndStructural)
      {
        AddCheckBox(list, myModel.FindDynamicUsages, "myFindDynamicUsages", "Find possible &dynamic usages");
        myAdditionalControlTabIndex++;
      }


      if (myModel.FindDynamicAndStructuralUsagesAvailable == Rider.Model.Refactorings.DynamicSearchType.SearchingAndStructural)
      {
        AddCheckBox(list, myModel.FindStructuralUsages, "myFindStructuralUsages", "Find s&tructurally compatible members");
        myAdditionalControlTabIndex++;

      }

      if (myModel.RenameFileAvailable)
      {
        AddCheckBox(list, myModel.RenameFile, "myRenameFiles", "&Synchronize file names accordingly to changes");
        myAdditionalControlTabIndex++;

      }

      if (myModel.AvailableScopes.Count > 0)
      {
        myTitleLabel = new Label
        {
          Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top,
          Name = "myTitleLabel",
          Text = "Select scope where to search for anonymous type:",
          AutoSize = true,
          TabIndex = myAdditionalControlTabIndex
        };
        list.Add(myTitleLabel);
        myAdditionalControlTabIndex ++;

        // Only the first scope's radio button starts checked.
        bool check = true;
        for (int i = 0; i < myModel.AvailableScopes.Count; i++)
        {
          var selection = myModel.AvailableScopes[i];
          var radioButton = new RadioButton
          {
            Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top,
            Name = "mySearchTextCheckbox",
            Margin = new Padding(20, 3, 0, 0),
            Tag = i,
            Text = selection,
            Checked = check,
            AutoSize = true,
            TabIndex = myAdditionalControlTabIndex
          };
          check = false;
          // Copies the loop index so each commit handler captures its own scope number rather than
          // the shared loop variable.
          int localScope = i;
          // The selected scope reaches the model only when the view model commits, not on each
          // click.
          myViewModel.OnCommit += () =>
          {
            if (radioButton.Checked)
              myModel.SearchScope.Value = localScope;
          };
          list.Add(radioButton);
          myAdditionalControlTabIndex++;
        }
      }

      return list;
    }

    /// <summary>
    /// The layout is a single column. The name label sits in row 0 and the editor in row 1. The
    /// extra controls fill rows from 2, and each takes its row number as its tab index. The
    /// search-in-text checkbox goes in the last row. There is one auto-size row style per extra
    /// control, plus three fixed ones.
    /// </summary>
    void InitializeComponent()
    {
      var additionalControls = GetAdditionalControls();
      myTitleLabel = new Label();
      mySearchTextCheckbox = new CheckBox();
      SuspendLayout();
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      RowStyles.Add(new RowStyle(SizeType.AutoSize));
      RowStyles.Add(new RowStyle(SizeType.AutoSize));
      RowStyles.Add(new RowStyle(SizeType.AutoSize));
      foreach (var control in additionalControls)
      {
        RowStyles.Add(new RowStyle(SizeType.AutoSize));
      }
      Dock = DockStyle.Top;
      TabIndex = 0;
      myTitleLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
      myTitleLabel.Name = "myTitleLabel";
      myTitleLabel.Text = "Na&me:";
      myTitleLabel.AutoSize = true;
      myEditboxName.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
      myEditboxName.Name = "myEditboxName";
      myEditboxName.TabIndex = 0;
      myEditboxName.Font = Shell.Instance.GetComponent<Application.UI.Components.Fonts.FontsManager>().DefaultCodeFont.Value;
      myEditboxName.AutoSize = true;
      mySearchTextCheckbox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
      mySearchTextCheckbox.Name = "mySearchTextCheckbox";
      mySearchTextCheckbox.TabIndex = myAdditionalControlTabIndex;
      mySearchTextCheckbox.Text = "Search in &comments and string literals";
      mySearchTextCheckbox.AutoSize = true;
      Controls.Add(myTitleLabel, 0, 0);
      Controls.Add(myEditboxName, 0, 1);
      var row = 2;
      foreach (var control in additionalControls)
      {
        control.TabIndex = row;
        Controls.Add(control, 0, row);
        row++;
      }
      Controls.Add(mySearchTextCheckbox, 0, row);
      Name = "RenameInitialControl";
      ResumeLayout(false);
    }

    #region XAML Context

    /// <summary>
    /// Resolve context of the primary naming policy provider's source file. It is marked as used
    /// implicitly, so nothing in code calls it.
    /// </summary>
    [UsedImplicitly]
    public IModuleReferenceResolveContext ResolveContext { get { return myWorkflow.DataModel.PrimaryNamingPolicyProvider.SourceFile.GetResolveContext(); } }

    [UsedImplicitly]
    public IDeclaredElement Element { get { return myViewModel.Element; } }

    #endregion

    #region IValidatorProvider implementation

    /// <summary>
    /// A new pair of validators is built on each enumeration, both attached to the name editor. One
    /// fails when the name is unchanged, the other when the internal naming check rejects it.
    /// </summary>
    public IEnumerable<IValidator> Validators
    {
      get
      {

        yield return new TextValidatorReentrantSafe(myEditboxName, ValidatorSeverity.Error,
          "The new name is the same as the original one", myViewModel.NameChanged,
          Shell.Instance.GetComponent<IShellLocks>(),
          Shell.Instance.GetComponent<JetBrains.Application.Interop.NativeHook.IWindowsHookManager>(),
          Environment);

        yield return new TextValidatorReentrantSafe(myEditboxName, ValidatorSeverity.Error,
          "The new name is not a valid name", myViewModel.NameChangedInternalNamingCheck,
          Shell.Instance.GetComponent<IShellLocks>(),
          Shell.Instance.GetComponent<JetBrains.Application.Interop.NativeHook.IWindowsHookManager>(),
          Environment);
      }
    }

    #endregion
  }
}
