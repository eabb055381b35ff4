/*
 * Edits an extract-method operation held in an IExtractMethod model: its name, static flag, return
 * value, parameter order and access rights, with a live preview of the resulting declaration. The
 * constructor builds the controls, copies the model's current state into them, maps access rights
 * to radio buttons and creates the parameter-name validator. Each change handler writes the
 * control's value back into the model through the shell's ReentrancyGuard and then regenerates the
 * preview, which reads the model under a read lock and the module's compilation context. Commit
 * only copies the checked access right into the model. The two validators are exposed through
 * Validators.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Validation;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.Validators;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Refactorings.CSharp;
using JetBrains.ReSharper.Refactorings.ExtractMethod;
using JetBrains.ReSharper.Refactorings.Workflow;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.ActionSystem.Menu;
using JetBrains.UI.Validation;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
    public class ExtractMethodPage : SafeUserControl, IValidatorProvider
    {
        private readonly ISolution mySolution;
        private readonly IModuleReferenceResolveContext myModuleReferenceResolveContext;

        private readonly IExtractMethod myExtractMethod;

        private readonly VbParametersListControl myParametersListControl;
        private GroupBox myGroupBox1;
        private RadioButton myPublicRadio;
        private RadioButton myInternalRadio;
        private RadioButton myProtectedRadio;
        private RadioButton myPrivateRadio;
        private readonly IContainer components;
        private Label label1;

        [TextIsValidName("This isn't a valid name", ValidatorSeverity.Error)]
        private TextBox myMethodNameTextBox;

        private CheckBox myDeclareStaticCheckBox;
        private Label label2;
        private ComboBox myReturnValueCombo;
        private Panel myParametersListPanel;
        private Label label3;
        private Button myMoveUpButton;
        private Button myMoveDownButton;
        private Label label4;
        private TextBox myPreviewTextBox;
        private PsiLanguageType myLanguage;
        /// <summary>
        /// Two-way map between each access right and its radio button: the constructor walks it by
        /// right to set up the buttons, and SetAccessRights walks it by button to read the choice
        /// back.
        /// </summary>
        private readonly BidirectionalMap<AccessRights, RadioButton> myButtons = new BidirectionalMap<AccessRights, RadioButton>();

        /// <summary>
        /// Passes only when every parameter name satisfies the model's IsValidName; it is
        /// re-evaluated from MyParametersListControl_OnModelUpdated and handed out by Validators.
        /// </summary>
        private readonly ExplicitlyManagedValidator myParameterNamesValidator;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout between SuspendLayout and ResumeLayout so layout runs once. The
        /// parameter panel is left empty and the radio buttons get no text here, because the
        /// constructor fills both at run time. Inside the group box the tab order runs from private
        /// (0, top) to public (3, bottom).
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.myMethodNameTextBox = new TextBox();
            this.myDeclareStaticCheckBox = new CheckBox();
            this.label2 = new Label();
            this.myReturnValueCombo = new ComboBox();
            this.myParametersListPanel = new Panel();
            this.label3 = new Label();
            this.myMoveUpButton = new Button();
            this.myMoveDownButton = new Button();
            this.label4 = new Label();
            this.myPreviewTextBox = new TextBox();
            this.myGroupBox1 = new GroupBox();
            this.myPublicRadio = new RadioButton();
            this.myInternalRadio = new RadioButton();
            this.myProtectedRadio = new RadioButton();
            this.myPrivateRadio = new RadioButton();
            this.myGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new Point(4, 11);
            this.label1.Name = "label1";
            this.label1.Size = new Size(111, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Method na&me:";
            this.label1.Click += new EventHandler(this.label1_Click);
            // 
            // myMethodNameTextBox
            // 
            this.myMethodNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.myMethodNameTextBox.Location = new Point(121, 8);
            this.myMethodNameTextBox.Name = "myMethodNameTextBox";
            this.myMethodNameTextBox.Size = new Size(481, 20);
            this.myMethodNameTextBox.TabIndex = 1;
            this.myMethodNameTextBox.TextChanged += new EventHandler(this.myMethodNameTextBox_TextChanged);
            // 
            // myDeclareStaticCheckBox
            // 
            this.myDeclareStaticCheckBox.Location = new Point(121, 34);
            this.myDeclareStaticCheckBox.Name = "myDeclareStaticCheckBox";
            this.myDeclareStaticCheckBox.Size = new Size(191, 17);
            this.myDeclareStaticCheckBox.TabIndex = 2;
            this.myDeclareStaticCheckBox.CheckedChanged += new EventHandler(this.myDeclareStaticCheckBox_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(3, 60);
            this.label2.Name = "label2";
            this.label2.Size = new Size(71, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Return value:";
            // 
            // myReturnValueCombo
            // 
            this.myReturnValueCombo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.myReturnValueCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.myReturnValueCombo.Location = new Point(121, 57);
            this.myReturnValueCombo.Name = "myReturnValueCombo";
            this.myReturnValueCombo.Size = new Size(481, 21);
            this.myReturnValueCombo.TabIndex = 4;
            this.myReturnValueCombo.SelectedIndexChanged += new EventHandler(this.myReturnValueCombo_SelectedIndexChanged);
            // 
            // myParametersListPanel
            // 
            this.myParametersListPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.myParametersListPanel.Location = new Point(7, 97);
            this.myParametersListPanel.Name = "myParametersListPanel";
            this.myParametersListPanel.Size = new Size(323, 131);
            this.myParametersListPanel.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(3, 81);
            this.label3.Name = "label3";
            this.label3.Size = new Size(63, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Parameters:";
            // 
            // myMoveUpButton
            // 
            this.myMoveUpButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.myMoveUpButton.Location = new Point(336, 97);
            this.myMoveUpButton.Name = "myMoveUpButton";
            this.myMoveUpButton.Size = new Size(75, 23);
            this.myMoveUpButton.TabIndex = 7;
            this.myMoveUpButton.Text = "Move &Up";
            this.myMoveUpButton.Click += new EventHandler(this.myMoveUpButton_Click);
            // 
            // myMoveDownButton
            // 
            this.myMoveDownButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.myMoveDownButton.Location = new Point(336, 126);
            this.myMoveDownButton.Name = "myMoveDownButton";
            this.myMoveDownButton.Size = new Size(75, 23);
            this.myMoveDownButton.TabIndex = 8;
            this.myMoveDownButton.Text = "Move &Down";
            this.myMoveDownButton.Click += new EventHandler(this.myMoveDownButton_Click);
            // 
            // label4
            // 
            this.label4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label4.AutoSize = true;
            this.label4.Location = new Point(4, 264);
            this.label4.Name = "label4";
            this.label4.Size = new Size(48, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Preview:";
            // 
            // myPreviewTextBox
            // 
            this.myPreviewTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.myPreviewTextBox.Location = new Point(6, 234);
            this.myPreviewTextBox.Multiline = true;
            this.myPreviewTextBox.Name = "myPreviewTextBox";
            this.myPreviewTextBox.ReadOnly = true;
            this.myPreviewTextBox.ScrollBars = ScrollBars.Vertical;
            this.myPreviewTextBox.Size = new Size(592, 142);
            this.myPreviewTextBox.TabIndex = 10;
            // 
            // myGroupBox1
            // 
            this.myGroupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.myGroupBox1.Controls.Add(this.myPublicRadio);
            this.myGroupBox1.Controls.Add(this.myInternalRadio);
            this.myGroupBox1.Controls.Add(this.myProtectedRadio);
            this.myGroupBox1.Controls.Add(this.myPrivateRadio);
            this.myGroupBox1.Location = new Point(418, 97);
            this.myGroupBox1.Name = "myGroupBox1";
            this.myGroupBox1.Size = new Size(181, 112);
            this.myGroupBox1.TabIndex = 11;
            this.myGroupBox1.TabStop = false;
            this.myGroupBox1.Text = "&Visibility";
            // 
            // myPublicRadio
            // 
            this.myPublicRadio.Location = new Point(7, 90);
            this.myPublicRadio.Name = "myPublicRadio";
            this.myPublicRadio.Size = new Size(168, 17);
            this.myPublicRadio.TabIndex = 3;
            this.myPublicRadio.TabStop = true;
            this.myPublicRadio.CheckedChanged += new EventHandler(this.AccessibilityCheckedChanged);
            // 
            // myInternalRadio
            // 
            this.myInternalRadio.Location = new Point(7, 66);
            this.myInternalRadio.Name = "myInternalRadio";
            this.myInternalRadio.Size = new Size(168, 17);
            this.myInternalRadio.TabIndex = 2;
            this.myInternalRadio.TabStop = true;
            this.myInternalRadio.CheckedChanged += new EventHandler(this.AccessibilityCheckedChanged);
            // 
            // myProtectedRadio
            // 
            this.myProtectedRadio.Location = new Point(7, 43);
            this.myProtectedRadio.Name = "myProtectedRadio";
            this.myProtectedRadio.Size = new Size(168, 17);
            this.myProtectedRadio.TabIndex = 1;
            this.myProtectedRadio.TabStop = true;
            this.myProtectedRadio.CheckedChanged += new EventHandler(this.AccessibilityCheckedChanged);
            // 
            // myPrivateRadio
            // 
            this.myPrivateRadio.Location = new Point(7, 20);
            this.myPrivateRadio.Name = "myPrivateRadio";
            this.myPrivateRadio.Size = new Size(168, 17);
            this.myPrivateRadio.TabIndex = 0;
            this.myPrivateRadio.TabStop = true;
            this.myPrivateRadio.CheckedChanged += new EventHandler(this.AccessibilityCheckedChanged);
            // 
            // ExtractMethodPage
            // 
            this.Controls.Add(this.myGroupBox1);
            this.Controls.Add(this.myPreviewTextBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.myMoveDownButton);
            this.Controls.Add(this.myMoveUpButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.myParametersListPanel);
            this.Controls.Add(this.myReturnValueCombo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.myDeclareStaticCheckBox);
            this.Controls.Add(this.myMethodNameTextBox);
            this.Controls.Add(this.label1);
            this.Name = "ExtractMethodPage";
            this.Size = new Size(602, 376);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.myGroupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// InitializeComponent must run before any control is touched. Assigning the name text, the
        /// check state, the combo selection and the checked radio button raises the change
        /// handlers, which write those same values back into the model. Any exception is logged, so
        /// the page can be left partly set up.
        /// </summary>
        public ExtractMethodPage(IExtractMethod extractMethod, ISolution solution, PsiLanguageType languageType, IModuleReferenceResolveContext moduleReferenceResolveContext)
            : base(solution.GetComponent<IUIApplication>())
        {
            mySolution = solution;
            myModuleReferenceResolveContext = moduleReferenceResolveContext;

            try
            {
                myLanguage = languageType;

                myExtractMethod = extractMethod;

                InitializeComponent();

                var refactoringsHelper = RefactoringsHelper.GetHelper(myLanguage);
                myDeclareStaticCheckBox.Text = refactoringsHelper.GetDeclareStaticText();

                // The list control fills the panel. Its focus changes refresh the move buttons,
                // and its model edits refresh the parameter validator and the preview.
                myParametersListControl = new VbParametersListControl(extractMethod, myLanguage) {Dock = DockStyle.Fill};
                myParametersListControl.FocusChanged += MyParametersListControl_OnFocusChanged;
                myParametersListControl.ModelUpdated += MyParametersListControl_OnModelUpdated;
                myParametersListPanel.Controls.Add(myParametersListControl);

                // dialog state
                myMethodNameTextBox.Text = myExtractMethod.Name;
                myDeclareStaticCheckBox.Checked = myExtractMethod.MakeStatic;
                // Toggling is offered only when both forms are possible; for example, with
                // CanBeStatic true and CanBeInstance false the box stays locked at the model's
                // value.
                myDeclareStaticCheckBox.Enabled = myExtractMethod.CanBeStatic && myExtractMethod.CanBeInstance;

                FillReturnValueCombo();
                UpdateMoveUpDown();
                UpdatePreview();

                myButtons.SetMapping(AccessRights.INTERNAL, myInternalRadio);
                myButtons.SetMapping(AccessRights.PRIVATE, myPrivateRadio);
                myButtons.SetMapping(AccessRights.PROTECTED, myProtectedRadio);
                myButtons.SetMapping(AccessRights.PUBLIC, myPublicRadio);

                // A right the model does not support stays visible but disabled. Its caption is
                // the language-specific keyword, capitalised.
                foreach (AccessRights accessRights in myButtons.LeftKeys)
                {
                    RadioButton button = myButtons.GetRightByLeft(accessRights);
                    button.Enabled = myExtractMethod.IsSupportedAccessRights(accessRights);
                    button.Text = ((DeclaredElementPresenter.Format(myLanguage, accessRights)).Capitalize());
                }
                // Checking the button raises AccessibilityCheckedChanged, which writes the same
                // right back into the model and refreshes the preview.
                myButtons.GetRightByLeft(myExtractMethod.AccessRights).Checked = true;

                // The radio captions were only set just above, so their mnemonics are assigned
                // here, after the text exists.
                var mnemonicProcessor = new MnemonicProcessorWinForms();
                mnemonicProcessor.UpdateMnemonics(this, myGroupBox1.Controls);

                myParameterNamesValidator = new ExplicitlyManagedValidator(
                    myParametersListPanel,
                    ValidatorSeverity.Error, "Parameter name is not valid",
                    () => myExtractMethod.Parameters.OrderedContent.All(x => myExtractMethod.IsValidName(x.Name)),
                    Shell.Instance.GetComponent<IShellLocks>(),
                    Shell.Instance.GetComponent<IWindowsHookManager>(),
                    Environment
                    );
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Every handler on the page passes the same guard key to ExecuteOrQueue, so their model
        /// updates share one reentrancy slot instead of running inside one another.
        /// </summary>
        private void MyParametersListControl_OnModelUpdated(object sender, EventArgs e)
        {
            Shell.Instance.Invocator.ReentrancyGuard.ExecuteOrQueue("myMethodNameTextBox_TextChanged", () =>
            {
                try
                {
                    myParameterNamesValidator.UpdateSync();
                    UpdatePreview();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            });
        }

        private void MyParametersListControl_OnFocusChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateMoveUpDown();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Mirrors the list control's own flags, for example disabling Move Up when the first
        /// parameter has focus. The constructor calls it first, and later calls come from focus
        /// changes.
        /// </summary>
        private void UpdateMoveUpDown()
        {
            try
            {
                myMoveUpButton.Enabled = myParametersListControl.MoveUpEnabled;
                myMoveDownButton.Enabled = myParametersListControl.MoveDownEnabled;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// When there are zero or one choices the combo is disabled, because there is nothing to
        /// pick. Selecting the model's current value raises SelectedIndexChanged, which writes the
        /// same value back into the model.
        /// </summary>
        private void FillReturnValueCombo()
        {
            try
            {
                foreach (string choice in myExtractMethod.ReturnValueChoices)
                {
                    myReturnValueCombo.Items.Add(choice);
                }

                if (myReturnValueCombo.Items.Count <= 1)
                {
                    myReturnValueCombo.Enabled = false;
                }

                myReturnValueCombo.SelectedItem = myExtractMethod.ReturnValue;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A new method-name validator is built each time this is enumerated. The parameter
        /// validator is the single instance created in the constructor.
        /// </summary>
        public IEnumerable<IValidator> Validators
        {
            get
            {
                yield return new
                    TextValidatorReentrantSafe(
                    myMethodNameTextBox,
                    ValidatorSeverity.Error,
                    "Method name is not valid", IsValidName,
                    Shell.Instance.GetComponent<IShellLocks>(),
                    Shell.Instance.GetComponent<IWindowsHookManager>(),
                    Environment
                    );
                yield return myParameterNamesValidator;
            }
        }

        /// <summary>
        /// Access rights are also pushed on every radio change, so this writes the final choice
        /// once more before the refactoring proceeds. The method always returns null.
        /// </summary>
        public IRefactoringPage Commit(JetBrains.Application.Progress.IProgressIndicator pi)
        {
            SetAccessRights();
            return null;
        }

        /// <summary>
        /// Radio buttons that share the group box are mutually exclusive, so at most one button is
        /// checked and it decides the right. If none is checked, the model keeps its previous
        /// value.
        /// </summary>
        private void SetAccessRights()
        {
            foreach (RadioButton button in myButtons.RightKeys)
            {
                if (button.Checked)
                {
                    myExtractMethod.AccessRights = myButtons.GetLeftByRight(button);
                }
            }
        }

        /// <summary>
        /// An invalid or empty name stays in the text box without reaching the model, so the model
        /// keeps the last valid name and the validator reports the error. A null Text is treated as
        /// the empty string.
        /// </summary>
        private void myMethodNameTextBox_TextChanged(object sender, EventArgs e)
        {
            Shell.Instance.Invocator.ReentrancyGuard.ExecuteOrQueue("myMethodNameTextBox_TextChanged", () =>
            {
                try
                {
                    string newName = myMethodNameTextBox.Text ?? "";
                    if (myExtractMethod.IsValidName(newName))
                    {
                        myExtractMethod.Name = newName;
                    }

                    UpdatePreview();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            });
        }

        /// <summary>
        /// Changing the return value can change the model's parameters and name, so the list is
        /// rebuilt and the name is copied back into the text box; that assignment raises
        /// TextChanged in turn.
        /// </summary>
        private void myReturnValueCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            Shell.Instance.Invocator.ReentrancyGuard.ExecuteOrQueue("myMethodNameTextBox_TextChanged", () =>
            {
                using (ReadLockCookie.Create())
                {
                    myExtractMethod.ReturnValue = (string) myReturnValueCombo.SelectedItem;
                    myParametersListControl.UpdateList();
                    myMethodNameTextBox.Text = myExtractMethod.Name;
                    UpdatePreview();
                }
            });
        }

        /// <summary>
        /// The list control reorders the model's parameters, and the preview is then regenerated to
        /// show the new order.
        /// </summary>
        private void myMoveUpButton_Click(object sender, EventArgs e)
        {
            Shell.Instance.Invocator.ReentrancyGuard.ExecuteOrQueue("myMethodNameTextBox_TextChanged", () =>
            {
                try
                {
                    myParametersListControl.MoveUp();
                    UpdatePreview();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            });
        }

        /// <summary>
        /// Mirrors the Move Up handler: the list control moves the parameter down, and the preview
        /// is rebuilt.
        /// </summary>
        private void myMoveDownButton_Click(object sender, EventArgs e)
        {
            Shell.Instance.Invocator.ReentrancyGuard.ExecuteOrQueue("myMethodNameTextBox_TextChanged", () =>
            {
                try
                {
                    myParametersListControl.MoveDown();
                    UpdatePreview();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            });
        }

        /// <summary>
        /// The box is only enabled when both forms are possible, so this writes a choice the model
        /// already allows.
        /// </summary>
        private void myDeclareStaticCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Shell.Instance.Invocator.ReentrancyGuard.ExecuteOrQueue("myMethodNameTextBox_TextChanged", () =>
            {
                try
                {
                    myExtractMethod.MakeStatic = myDeclareStaticCheckBox.Checked;
                    UpdatePreview();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            });
        }

        /// <summary>
        /// The model is read under a read lock and in the module's compilation context, after
        /// asserting that every document is committed. The preview is rewritten only when the model
        /// is valid and every parameter name is valid; otherwise the last good preview stays
        /// visible.
        /// </summary>
        private void UpdatePreview()
        {
            try
            {
                using (ReadLockCookie.Create())
                using (CompilationContextCookie.GetOrCreate(myModuleReferenceResolveContext))
                {
                    mySolution.GetPsiServices().Files.AssertAllDocumentAreCommitted();
                    if (myExtractMethod.IsValid)
                    {
                        if (myExtractMethod.Parameters.OrderedContent.All(x => myExtractMethod.IsValidName(x.Name)))
                        {
                            myPreviewTextBox.Text = myExtractMethod.PreviewDeclaration();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// A single click raises CheckedChanged on both the unchecked and the newly checked button.
        /// Both calls scan all buttons, so the model ends up with the checked button's right either
        /// way.
        /// </summary>
        private void AccessibilityCheckedChanged(object sender, EventArgs e)
        {
            Shell.Instance.Invocator.ReentrancyGuard.ExecuteOrQueue("myMethodNameTextBox_TextChanged", () =>
            {
                SetAccessRights();
                UpdatePreview();
            });
        }

        /// <summary>
        /// Matches the delegate signature that the method-name text validator expects, and forwards
        /// the check to the model.
        /// </summary>
        private bool IsValidName(string name)
        {
            return myExtractMethod.IsValidName(name);
        }
    }
}
