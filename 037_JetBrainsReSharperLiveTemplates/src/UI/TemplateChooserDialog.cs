/*
 * Shows a modal dialog in which the user picks a live template from a filter panel and can also
 * add it to a quick list that accepts it. The constructor loads the supported quick lists from the
 * bound store, builds the panel and, once the panel has loaded, ties UpdateUI to its selection
 * under a lifetime that Dispose ends. UpdateUI keeps OK, the checkbox and the combo box in step
 * with the selection, and the OK handler adds the template to the chosen quick list before the
 * dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Help;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Feature.Services.LiveTemplates;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.SurroundTemplates;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Support;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.ReSharper.LiveTemplates.UI.ToolWindow;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Components;
using JetBrains.UI.Controls;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.ReSharper.LiveTemplates.UI
{
  public class TemplateChooserDialog : Form
  {
    private readonly System.ComponentModel.Container components;

    /// <summary>
    /// Pairs each quick list support with its stored quick list; supports whose quick list loads as
    /// null are left out, so the combo box never offers them.
    /// </summary>
    private readonly ICollection<SupportedQuickList> myQuickLists;
    private Label label1;
    private SaveStateCheckBox myAddToQuicklistCheckbox;
    private Button myCancelButton;
    private Button myOKButton;
    private ComboBox myQuickListsComboBox;
    private Panel myTemplatesPanel;

    /// <summary>
    /// Child of the caller's lifetime, or of the eternal lifetime when none is given; terminating
    /// it in Dispose ends everything bound to myLifetime, including the selection subscription.
    /// </summary>
    private readonly LifetimeDefinition myLifetimeDefinition;
    private readonly TemplatesFilterPanel myFilterPanel;
    private readonly StoredTemplatesProvider myStoredTemplatesProvider;
    private readonly Lifetime myLifetime;
    private readonly IContextBoundSettingsStore myBoundStore;

    /// <summary>
    /// Binds the shell's settings store live to the context built from the data context factory for
    /// as long as lifetime lasts, then delegates to the main constructor.
    /// </summary>
    [UsedImplicitly]
    public TemplateChooserDialog([NotNull] Lifetime lifetime, [NotNull] IEnumerable<QuickListSupport> quickListSupports,
      [NotNull] IEnumerable<ITemplateScopePoint> realScopePoints,
      [NotNull] Func<Lifetime, DataContexts, IDataContext> dataContext,
      TemplateApplicability applicability)
      : this(quickListSupports, realScopePoints,
        Shell.Instance.GetComponent<ISettingsStore>().BindToContextLive(lifetime,
          ContextRange.Smart(dataContext)), applicability)
    {
    }

    public TemplateChooserDialog(IEnumerable<QuickListSupport> quickListSupports,
      IEnumerable<ITemplateScopePoint> realScopePoints,
      IContextBoundSettingsStore boundStore,
      TemplateApplicability applicability, [CanBeNull] Lifetime? lifetime = null)
    {
      // Every load and save below goes through this store, so a null store is rejected before any
      // control is built.
      if (boundStore == null) throw new ArgumentException("boundStore == null");
      InitializeComponent();

      myLifetimeDefinition = DataFlow.Lifetimes.Define(lifetime ?? EternalLifetime.Instance, "TemplateChooserDialog");
      myLifetime = myLifetimeDefinition.Lifetime;

      myBoundStore = boundStore;
      myStoredTemplatesProvider = StoredTemplatesProvider.Instance;

      myQuickLists = new List<SupportedQuickList>();
      foreach (QuickListSupport quickListSupport in quickListSupports)
      {
        var quickList = myStoredTemplatesProvider.LoadQuickList(myBoundStore, quickListSupport.MainPoint.QuickListUID);
        if (quickList != null)
          myQuickLists.Add(new SupportedQuickList(quickListSupport, quickList.QuickList));
      }

      myFilterPanel = new TemplatesFilterPanel(myLifetime,
        new TemplatesExplorerParams
        {
          Applicability = applicability,
          ShowCheckboxes = false,
          UseQuicklist = false,
          RealScopePoints = realScopePoints,
          InitialStore = myBoundStore,
          ListenSettingsEvents = false
        });

      var control = new EitherControl(myFilterPanel);
      myTemplatesPanel.Controls.Add(control);

      // UpdateUI runs once for the initial selection and then on every change; exceptions are
      // logged rather than left to escape the event handler.
      myFilterPanel.Loaded += (sender, args) =>
        {
          try
          {
            this.UpdateUI();
            myFilterPanel.SelectedTemplateChanged.Advise(myLifetime, this.UpdateUI);
          }
          catch (Exception ex)
          {
            Logger.LogException(ex);
          }
        };

      Shell.Instance.GetComponent<IWindowBranding>().SetIconAndHelp(this, Shell.Instance.GetComponent<HelpSystem>(), "Reference__Choose_Template");
    }

    /// <summary>
    /// Template to use.
    /// </summary>
    public Template Template { get { return myFilterPanel.GetSelectedTemplate(); } }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
          components.Dispose();

        myLifetimeDefinition.Terminate();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Recomputes state from the current selection: the combo box is refilled from scratch with the
    /// quick lists whose support accepts the template's context and that do not yet contain it.
    /// With three lists where one rejects the context and one already holds the template, one entry
    /// remains, the checkbox is enabled and index 0 is selected; with no entries or no template the
    /// checkbox is disabled.
    /// </summary>
    private void UpdateUI()
    {
      Template template = this.Template;

      myOKButton.Enabled = (template != null);

      myQuickListsComboBox.Items.Clear();
      if (template != null)
      {
        foreach (SupportedQuickList supportedQuickList in myQuickLists.Where(obj =>
          obj.QuickListSupport.AcceptTemplateContext(template.Context) && !obj.QuickList.Contains(new TemplateReference(template))))
          myQuickListsComboBox.Items.Add(supportedQuickList);

        if (myQuickListsComboBox.Items.Count > 0)
        {
          myAddToQuicklistCheckbox.Enable();
          myQuickListsComboBox.SelectedIndex = 0;
        }
        else
          myAddToQuicklistCheckbox.Disable(false);
      }
      else
        myAddToQuicklistCheckbox.Disable(false);
    }

    /// <summary>
    /// The OK button's DialogResult closes the dialog either way; this handler only adds to a quick
    /// list, and does nothing unless the checkbox is both enabled and checked.
    /// </summary>
    private void myOKButton_Click(object sender, EventArgs e)
    {
      if (!myAddToQuicklistCheckbox.Enabled || !myAddToQuicklistCheckbox.Checked) return;

      Logger.Assert(this.Template != null, "Template != null");
      // The list is reloaded by UID instead of reusing myQuickLists, so the add and save work on
      // the stored state as it is now; a list that no longer loads is skipped.
      QuickListEx quicklist = myStoredTemplatesProvider.LoadQuickList(myBoundStore,
        ((SupportedQuickList)myQuickListsComboBox.SelectedItem).MainPoint.QuickListUID);
      if (quicklist == null) return;

      // A template already referenced by UID is not added twice.
      if (quicklist.TemplateReferences.Any(reference => reference.UID.Equals(this.Template.UID))) return;

      quicklist.QuickList.Add(this.Template);
      quicklist.SaveToStore(myBoundStore);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.myTemplatesPanel = new System.Windows.Forms.Panel();
      this.label1 = new System.Windows.Forms.Label();
      this.myAddToQuicklistCheckbox = new SaveStateCheckBox();
      this.myCancelButton = new System.Windows.Forms.Button();
      this.myOKButton = new System.Windows.Forms.Button();
      this.myQuickListsComboBox = new System.Windows.Forms.ComboBox();
      this.SuspendLayout();
      //
      // myTemplatesPanel
      //
      this.myTemplatesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top
        | System.Windows.Forms.AnchorStyles.Bottom)
        | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right)));
      this.myTemplatesPanel.Location = new System.Drawing.Point(8, 24);
      this.myTemplatesPanel.Name = "myTemplatesPanel";
      this.myTemplatesPanel.Size = new System.Drawing.Size(520, 307);
      this.myTemplatesPanel.TabIndex = 1;
      //
      // label1
      //
      this.label1.Location = new System.Drawing.Point(8, 8);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(192, 16);
      this.label1.TabIndex = 0;
      this.label1.Text = "Available &templates:";
      //
      // myAddToQuicklistCheckbox
      //
      this.myAddToQuicklistCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.myAddToQuicklistCheckbox.Location = new System.Drawing.Point(8, 337);
      this.myAddToQuicklistCheckbox.Name = "myAddToQuicklistCheckbox";
      this.myAddToQuicklistCheckbox.Size = new System.Drawing.Size(152, 24);
      this.myAddToQuicklistCheckbox.TabIndex = 2;
      this.myAddToQuicklistCheckbox.Text = "&Add to quicklist";
      this.myAddToQuicklistCheckbox.CheckedChanged += new System.EventHandler(this.myAddToQuicklistCheckbox_CheckedChanged);
      //
      // myCancelButton
      //
      this.myCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.myCancelButton.Location = new System.Drawing.Point(456, 363);
      this.myCancelButton.Name = "myCancelButton";
      this.myCancelButton.Size = new System.Drawing.Size(75, 23);
      this.myCancelButton.TabIndex = 4;
      this.myCancelButton.Text = "Cancel";
      //
      // myOKButton
      //
      this.myOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.myOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.myOKButton.Location = new System.Drawing.Point(376, 363);
      this.myOKButton.Name = "myOKButton";
      this.myOKButton.Size = new System.Drawing.Size(75, 23);
      this.myOKButton.TabIndex = 3;
      this.myOKButton.Text = "OK";
      this.myOKButton.Click += new System.EventHandler(this.myOKButton_Click);
      //
      // myQuickListsComboBox
      //
      this.myQuickListsComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right)));
      this.myQuickListsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.myQuickListsComboBox.Enabled = false;
      this.myQuickListsComboBox.FormattingEnabled = true;
      this.myQuickListsComboBox.Location = new System.Drawing.Point(8, 365);
      this.myQuickListsComboBox.Name = "myQuickListsComboBox";
      this.myQuickListsComboBox.Size = new System.Drawing.Size(360, 21);
      this.myQuickListsComboBox.TabIndex = 5;
      //
      // TemplateChooserDialog
      //
      this.AcceptButton = this.myOKButton;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.myCancelButton;
      this.ClientSize = new System.Drawing.Size(536, 393);
      this.Controls.Add(this.myQuickListsComboBox);
      this.Controls.Add(this.myOKButton);
      this.Controls.Add(this.myCancelButton);
      this.Controls.Add(this.myAddToQuicklistCheckbox);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.myTemplatesPanel);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "TemplateChooserDialog";
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Choose Template";
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// The combo box, disabled by the designer, is usable only while the checkbox is both checked
    /// and enabled.
    /// </summary>
    private void myAddToQuicklistCheckbox_CheckedChanged(object sender, EventArgs e)
    {
      myQuickListsComboBox.Enabled = myAddToQuicklistCheckbox.Checked && myAddToQuicklistCheckbox.Enabled;
    }
  }
}
