/*
 * Provides a WinForms panel for editing a move-to-folder model. The panel holds a target-folder
 * field, radio buttons for the file layout, option check boxes and a checked tree of items to
 * move. The constructor builds the controls and copies the model's values into them, then
 * subscribes handlers that write each change back to the model. When tree check states change,
 * they are copied into each hierarchy item's IncludedProperty, and validation and node
 * presentation are refreshed under a read lock. Two validators show the model's validation
 * strings, where an empty string means valid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Validation;
using JetBrains.DataFlow;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.ReSharper.Refactorings.Move.MoveToFolder;
using JetBrains.ReSharper.Refactorings.Move.MoveToFolder.Pages;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.UI.Validation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls {
    public class MoveToFolderPageControl : SafePanel, IValidatorProvider {
        private readonly MoveToFolderWorkflow myWorkflow;
        private readonly MoveToFolderTreeView myTreeView;
        /// <summary>
        /// Checks the item tree; its predicate is UpdateTreeValidation and its message is the
        /// model's TreeValidationResult.
        /// </summary>
        private readonly TreeValidator myNotEmptyValidator;
        /// <summary>
        /// Checks the folder text; its predicate is TargetFolderChanged and its message is the
        /// model's TextfieldValidationResult.
        /// </summary>
        private readonly TargetFolderValidator myFolderValidator;
        private Panel myFolderPanel;
        private TableLayoutPanel myNewFilesPanel;
        private TableLayoutPanel myTreePanel;
        private readonly TableLayoutPanel myNamePanel;
        private readonly TableLayoutPanel myButtonCreateFolderPanel;
        private readonly MoveToFolderModel myModel;
        private readonly MoveToFolderPage myPage;
        private readonly IContainer components;
        private RadioButton myRadioPreserveHierarchy;
        private RadioButton myRadioMakeFlat;
        private CheckBox myCheckFixNamespaces;
        private CheckBox myCheckSearchInRelatedFiles;
        private CheckBox myCheckFixVisibility;
        private Label label1;
        private CompletionPickerEdit myTargetFolderEdit;
        private Label label3;
        private Label label2;
        private Panel myPanel;
        private Button myButtonCreateFolder;
        private TableLayoutPanel myOptionsPanel;

        public MoveToFolderPageControl(MoveToFolderWorkflow workflow, MoveToFolderPage page, MoveToFolderModel model)
        {
            myWorkflow = workflow;
            myPage = page;
            myModel = model;
            components = new Container();
            myNamePanel = new TableLayoutPanel();
            myButtonCreateFolderPanel = new TableLayoutPanel();
            myTargetFolderEdit = new CompletionPickerEdit(workflow.GetComponent<CompletionPickerEditComponents>(), workflow.Solution);
            myTreeView = new MoveToFolderTreeView(new MoveToFolderTreeModel(workflow), new MoveToFolderTreeController(workflow), workflow) {Dock = DockStyle.Fill};
            var locks = Shell.Instance.GetComponent<IShellLocks>();
            var windowsHookManager = Shell.Instance.GetComponent<IWindowsHookManager>();
            // The validators are created before InitializeComponent and start with an empty
            // message. The real text is set through SetMessage each time a predicate runs.
            myFolderValidator = new TargetFolderValidator(myTargetFolderEdit, ValidatorSeverity.Error, "", TargetFolderChanged, locks, windowsHookManager, Environment);
            myNotEmptyValidator = new TreeValidator(myTreeView, ValidatorSeverity.Error, "", UpdateTreeValidation, locks, windowsHookManager, Environment);
            InitializeComponent();
            myPanel.Controls.Add(myTreeView);

            // Initial values are pushed into the controls before any handler is subscribed.
            // Setting Checked or Text here therefore does not write back to the model or trigger
            // validation.
            SetAllItemsChecked();
            myTargetFolderEdit.Text.Value = model.FolderName.Value;
            myRadioPreserveHierarchy.Checked = !model.MoveToSeparateFiles.Value;
            myRadioMakeFlat.Checked = model.MoveToSeparateFiles.Value;
            myCheckFixNamespaces.Checked = model.FixNamespaces.Value;
            myCheckFixVisibility.Checked = model.FixVisibility.Value;
            myCheckSearchInRelatedFiles.Checked = model.SearchInRelatedFiles.Value;
            model.CreateFolderEnabled.Advise(this.DefineWinFormsLifetime(), SetCreateFolderEnabled);

            // UpdateFolderName runs first so that the model's FolderName holds the new text before
            // the folder validator re-evaluates.
            myTargetFolderEdit.Text.Change.Advise(this.DefineWinFormsLifetime(), args =>
                {
                    UpdateFolderName();
                    TargetFolderTextChanged(args.New);
                });
            myRadioPreserveHierarchy.CheckedChanged += PreserveHierarchyCheckedChanged;
            // This radio has two handlers, which run in subscription order. The model's
            // MoveToSeparateFiles is updated before RadioCheckedChanged recomputes tree
            // validation.
            myRadioPreserveHierarchy.CheckedChanged += RadioCheckedChanged;
            myRadioMakeFlat.CheckedChanged += RadioCheckedChanged;
            myCheckFixNamespaces.CheckedChanged += FixNamespacesCheckedChanged;
            myCheckFixVisibility.CheckedChanged += FixVisibilityCheckedChanged;
            myCheckSearchInRelatedFiles.CheckedChanged += SearchInRelatedFilesCheckedChanged;
            myButtonCreateFolder.Click += CreateFolderClick;
            myTreeView.NodeStateChanged += NodeStateHasChanged;
        }

        /// <summary>
        /// Once the workflow's executer lifetime has ended, this reports invalid without touching
        /// the page. Otherwise the page recomputes the result, the validator takes its text, and
        /// only an empty string counts as valid.
        /// </summary>
        private bool UpdateTreeValidation()
        {
            if(myWorkflow.WorkflowExecuterLifetime.IsTerminated)
                return false;

            myPage.UpdateTreeValidation();
            myNotEmptyValidator.SetMessage(myModel.TreeValidationResult.Value);
            return myModel.TreeValidationResult.Value == "";
        }

        private void SetAllItemsChecked()
        {
            // Only leaf items, those with no children, are seeded from IncludedProperty. Parent
            // nodes are not set directly here.
            var allSourceItems = myWorkflow.AllHierarchyItems().Where(x => x.Children.Count == 0);
            foreach(var hierarchyItem in allSourceItems)
            {
                foreach(var node in myTreeView.Model.GetNodes(hierarchyItem))
                {
                    myTreeView.SetNodeState(node, hierarchyItem.IncludedProperty.Value ? CheckState.Checked : CheckState.Unchecked);
                }
            }
        }

        /// <summary>
        /// Runs over every item, parents included. An item shown by several nodes ends up with the
        /// state of the last node visited. Any state other than Checked, including Indeterminate,
        /// counts as excluded.
        /// </summary>
        private void CommitCheckStates()
        {
            foreach(var hierarchyItem in myWorkflow.AllHierarchyItems())
            {
                foreach(var node in myTreeView.Model.GetNodes(hierarchyItem))
                {
                    hierarchyItem.IncludedProperty.Value = myTreeView.GetNodeState(node) == CheckState.Checked;
                }
            }
        }

        /// <summary>
        /// Both radios are subscribed, so switching layout can run this once per radio. The
        /// validation and presentation refresh is queued under a read lock, after the check states
        /// have been committed synchronously.
        /// </summary>
        private void RadioCheckedChanged(object sender, EventArgs eventArgs)
        {
            CommitCheckStates();
            Shell.Instance.Locks.ExecuteOrQueueReadLock("MoveToFolderPageControl.TargetFolderChanged",
                () =>
                    {
                        myNotEmptyValidator.UpdateSync();
                        myTreeView.UpdateAllNodesPresentation();
                    });
        }

        /// <summary>
        /// The newText argument is ignored; validity comes only from the model's
        /// TextfieldValidationResult, which is read after UpdateFolderName has stored the text.
        /// </summary>
        private bool TargetFolderChanged(string newText)
        {
            myFolderValidator.SetMessage(myModel.TextfieldValidationResult.Value);
            return myModel.TextfieldValidationResult.Value == "";
        }

        /// <summary>
        /// Check states are committed at once. The refresh is run or queued under a read lock, and
        /// at that point documents are asserted committed and PSI caches updated before the tree is
        /// revalidated.
        /// </summary>
        private void NodeStateHasChanged(object sender, NodeStateChangedEventArgs e)
        {
            CommitCheckStates();
            Shell.Instance.Locks.ExecuteOrQueueReadLock("MoveToFolderPageControl.NodeStateHasChanged",
                () =>
                    {
                        // The queued work may run after the control has been disposed, so it stops
                        // here in that case.
                        if(IsDisposed)
                            return;
                        myWorkflow.PsiServices.Files.AssertAllDocumentAreCommitted();
                        myWorkflow.PsiServices.Caches.Update();

                        myNotEmptyValidator.UpdateSync();
                        myTreeView.UpdateAllNodesPresentation();
                    });
        }

        /// <summary>
        /// The tree view is disposed whatever the value of disposing; the components container is
        /// disposed only on an explicit dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
                components.Dispose();

            myTreeView.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            label3 = new Label();
            myRadioPreserveHierarchy = new RadioButton();
            myRadioMakeFlat = new RadioButton();
            myCheckFixNamespaces = new CheckBox();
            myCheckSearchInRelatedFiles = new CheckBox();
            label2 = new Label();
            myPanel = new Panel();
            myButtonCreateFolder = new Button();
            myCheckFixVisibility = new CheckBox();
            myNewFilesPanel = new TableLayoutPanel();
            myOptionsPanel = new TableLayoutPanel();
            myTreePanel = new TableLayoutPanel();
            myFolderPanel = new Panel();
            var nestingPadding = new Padding(30, 5, 10, 5);
            var bottomIndent = new Padding(7, 0, 0, 5);

            myNamePanel.SuspendLayout();
            myButtonCreateFolderPanel.SuspendLayout();
            myFolderPanel.SuspendLayout();
            myNewFilesPanel.SuspendLayout();
            myOptionsPanel.SuspendLayout();
            myTreePanel.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Name = "label1";
            label1.TabIndex = 1;
            label1.Text = "&Target folder:";
            label1.Dock = DockStyle.Fill;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Name = "label3";
            label3.TabIndex = 5;
            label3.Text = "Specify how to create new files:";
            // 
            // myRadioPreserveHierarchy
            // 
            myRadioPreserveHierarchy.AutoSize = true;
            myRadioPreserveHierarchy.Name = "myRadioPreserveHierarchy";
            myRadioPreserveHierarchy.TabIndex = 6;
            myRadioPreserveHierarchy.TabStop = true;
            myRadioPreserveHierarchy.Text = "Preserve &hierarchy of folders and file names";
            myRadioPreserveHierarchy.UseVisualStyleBackColor = true;
            myRadioPreserveHierarchy.Margin = new Padding(30, 5, 0, 0);
            // 
            // myRadioMakeFlat
            // 
            myRadioMakeFlat.AutoSize = true;
            myRadioMakeFlat.Name = "myRadioMakeFlat";
            myRadioMakeFlat.TabIndex = 7;
            myRadioMakeFlat.TabStop = true;
            myRadioMakeFlat.Text = "Put classes into &separate files";
            myRadioMakeFlat.UseVisualStyleBackColor = true;
            myRadioMakeFlat.Margin = nestingPadding;
            // 
            // myCheckFixNamespaces
            // 
            myCheckFixNamespaces.AutoSize = true;
            myCheckFixNamespaces.Name = "myCheckFixNamespaces";
            myCheckFixNamespaces.TabIndex = 9;
            myCheckFixNamespaces.Text = "&Fix namespaces";
            myCheckFixNamespaces.UseVisualStyleBackColor = true;
            myCheckFixNamespaces.Margin = bottomIndent;
            // 
            // myCheckSearchInRelatedFiles
            // 
            myCheckSearchInRelatedFiles.AutoSize = true;
            myCheckSearchInRelatedFiles.Name = "myCheckSearchInRelatedFiles";
            myCheckSearchInRelatedFiles.TabIndex = 10;
            myCheckSearchInRelatedFiles.Text = "&Search in related files";
            myCheckSearchInRelatedFiles.UseVisualStyleBackColor = true;
            myCheckSearchInRelatedFiles.Margin = bottomIndent;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Name = "label2";
            label2.TabIndex = 12;
            label2.Text = "Specify set of classes to move:";
            label2.Margin = new Padding(4, 0, 0, 3);
            // 
            // myPanel
            // 
            myPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            myPanel.Name = "myPanel";
            myPanel.TabIndex = 9;

            // 
            // myTargetFolderEdit
            // 
            myTargetFolderEdit.TextBox.AcceptsTab = true;
            myTargetFolderEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            myTargetFolderEdit.Name = "myTargetFolderEdit";
            myTargetFolderEdit.TabIndex = 2;
            myTargetFolderEdit.AutoSize = true;
            myTargetFolderEdit.Margin = nestingPadding;
            // 
            // myButtonCreateFolderPanel
            // 
            myButtonCreateFolderPanel.Controls.Add(myButtonCreateFolder);
            myButtonCreateFolderPanel.AutoSize = true;
            myButtonCreateFolderPanel.Dock = System.Windows.Forms.DockStyle.Right;
            // 
            // myButtonCreateFolder
            // 
            myButtonCreateFolder.Name = "myButtonCreateFolder";
            myButtonCreateFolder.TabIndex = 3;
            myButtonCreateFolder.Text = "&Create this folder";
            myButtonCreateFolder.UseVisualStyleBackColor = true;
            myButtonCreateFolder.AutoSize = true;
            myButtonCreateFolder.Dock = System.Windows.Forms.DockStyle.Top;
            myButtonCreateFolder.MinimumSize = new Size(75, 26);
            // 
            // myCheckFixVisibility
            // 
            myCheckFixVisibility.AutoSize = true;
            myCheckFixVisibility.Name = "myCheckFixVisibility";
            myCheckFixVisibility.TabIndex = 10;
            myCheckFixVisibility.Text = "&Allow change internal visibility to public when it is required";
            myCheckFixVisibility.UseVisualStyleBackColor = true;
            myCheckFixVisibility.Margin = bottomIndent;
            myTreePanel.Dock = DockStyle.Fill;

            myNewFilesPanel.Dock = DockStyle.Top;
            myOptionsPanel.Dock = DockStyle.Top;
            myNamePanel.Dock = DockStyle.Top;
            myFolderPanel.Dock = DockStyle.Fill;

            myTreePanel.AutoSize = true;
            myNewFilesPanel.AutoSize = true;
            myNamePanel.AutoSize = true;
            myOptionsPanel.AutoSize = true;
            myFolderPanel.AutoSize = true;

            myPanel.Margin = bottomIndent;
            myTreePanel.Controls.Add(myPanel, 0, 1);
            myTreePanel.Controls.Add(label2, 0, 0);

            // 
            // myNewFilesPanel
            // 
            myNewFilesPanel.TabIndex = 4;
            // 
            // myTreePanel
            // 
            myTreePanel.TabIndex = 11;
            // 
            // myOptionsPanel
            // 
            myOptionsPanel.TabIndex = 8;
            myOptionsPanel.Controls.Add(myCheckFixNamespaces, 0, 0);
            myOptionsPanel.Controls.Add(myCheckFixVisibility, 0, 1);
            myOptionsPanel.Controls.Add(myCheckSearchInRelatedFiles, 0, 2);
            myNewFilesPanel.Controls.Add(myRadioMakeFlat, 0, 2);
            myNewFilesPanel.Controls.Add(myRadioPreserveHierarchy, 0, 1);
            myNewFilesPanel.Controls.Add(label3, 0, 0);

            myFolderPanel.MinimumSize = myButtonCreateFolder.PreferredSize;
            var tempPanel = new TableLayoutPanel();
            tempPanel.Dock = DockStyle.Fill;
            tempPanel.AutoSize = true;
            tempPanel.Controls.Add(myTargetFolderEdit);
            myFolderPanel.Controls.Add(tempPanel);
            new TableLayoutPanel();
            myFolderPanel.Controls.Add(myButtonCreateFolderPanel);

            Controls.Add(myTreePanel);
            Controls.Add(myOptionsPanel);
            Controls.Add(myNewFilesPanel);
            Controls.Add(myNamePanel);
            // 
            // myNamePanel
            // 
            myNamePanel.TabIndex = 0;
            myNamePanel.Controls.Add(myFolderPanel, 0, 1);
            myNamePanel.Controls.Add(label1, 0, 0);
            myOptionsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            myOptionsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            myNewFilesPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            myNewFilesPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            myNewFilesPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            myTreePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            myTreePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            myNamePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            myNamePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // MoveToFolderPageControl
            // 
            Name = "MoveToFolderPageControl";
            AutoSize = true;
            myButtonCreateFolderPanel.ResumeLayout(false);
            myFolderPanel.ResumeLayout(false);
            myNamePanel.ResumeLayout(false);
            myNewFilesPanel.ResumeLayout(false);
            myOptionsPanel.ResumeLayout(false);
            myTreePanel.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        /// <summary>
        /// Returns a new two-element array on each call: the folder validator first, then the tree
        /// validator.
        /// </summary>
        public IEnumerable<IValidator> Validators
        {
            get
            {
                IValidator[] validators = new IValidator[] {myFolderValidator, myNotEmptyValidator};
                return validators;
            }
        }

        private void UpdateFolderName()
        {
            myModel.FolderName.Value = myTargetFolderEdit.Text.Value;
        }

        private void FixNamespacesCheckedChanged([NotNull] object sender, [NotNull] EventArgs args)
        {
            myModel.FixNamespaces.Value = myCheckFixNamespaces.Checked;
        }

        private void FixVisibilityCheckedChanged([NotNull] object sender, [NotNull] EventArgs args)
        {
            myModel.FixVisibility.Value = myCheckFixVisibility.Checked;
        }

        private void SearchInRelatedFilesCheckedChanged([NotNull] object sender, [NotNull] EventArgs args)
        {
            myModel.SearchInRelatedFiles.Value = myCheckSearchInRelatedFiles.Checked;
        }

        /// <summary>
        /// Driven by the model's CreateFolderEnabled property through the advise in the
        /// constructor.
        /// </summary>
        private void SetCreateFolderEnabled(bool value)
        {
            myButtonCreateFolder.Enabled = value;
        }

        /// <summary>
        /// Only fires the model's CreateClicked signal; creating the folder is left to whoever
        /// listens.
        /// </summary>
        private void CreateFolderClick([NotNull] object sender, [NotNull] EventArgs args)
        {
            myModel.CreateClicked.Fire();
        }

        /// <summary>
        /// Only this radio writes MoveToSeparateFiles. The flat option is covered because checking
        /// it unchecks this radio, which makes the value true.
        /// </summary>
        private void PreserveHierarchyCheckedChanged([NotNull] object sender, [NotNull] EventArgs args)
        {
            myModel.MoveToSeparateFiles.Value = !myRadioPreserveHierarchy.Checked;
        }

        /// <summary>
        /// The text value is unused; Update re-runs TargetFolderChanged against the model's current
        /// result.
        /// </summary>
        private void TargetFolderTextChanged([NotNull] string value)
        {
            myFolderValidator.Update();
        }

        /// <summary>
        /// Lets the page replace the message text each time the folder predicate runs.
        /// </summary>
        private class TargetFolderValidator : TextValidatorReentrantSafe
        {
            public TargetFolderValidator(Control control, ValidatorSeverity severity, JetBrains.UI.RichText.RichText message, Func<string, bool> funcIsValid, IShellLocks locks, IWindowsHookManager windowsHookManager, IUIApplication environment) : base(control, severity, message, funcIsValid, locks, windowsHookManager, environment)
            {
            }

            public void SetMessage(string message)
            {
                Message = new JetBrains.UI.RichText.RichText(message);
            }
        }

        /// <summary>
        /// Its predicate takes no text and is re-run explicitly through UpdateSync, after tree
        /// check states change or the layout radio changes.
        /// </summary>
        private class TreeValidator : ExplicitlyManagedValidator
        {
            public TreeValidator(Control control, ValidatorSeverity error, string message, Func<bool> predicate, IShellLocks locks, IWindowsHookManager windowsHookManager, IUIApplication environment) : base(control, error, message, predicate, locks, windowsHookManager, environment)
            {
            }

            public void SetMessage(string message)
            {
                Message = new JetBrains.UI.RichText.RichText(message);
            }
        }
    }
}
