/*
 * Lets the user pick an image either from disk as a local resource or as a field of a project
 * resource file from JetProjectResourceService. Each pick, import or clear replaces AddedResource
 * and the preview. Images imported into a resource file are also recorded in
 * CreatedProjectResources. The radio buttons choose which block of controls ChangeActiveBlock
 * enables, and picking a resource file fills its field list.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Diagnostics;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Views.Controls
{
  public class JetResourceEditorDialog : Form
  {
    /// <summary>
    /// Owner window for both file dialogs, taken from the designer surface control service.
    /// </summary>
    [NotNull] private readonly IWin32Window myOwner;
    /// <summary>
    /// Matches any single non-word character; PreprocessName replaces each match with an
    /// underscore.
    /// </summary>
    [NotNull] private readonly Regex namingRule = new Regex(@"[\W]");
    [NotNull] private readonly CodeDomProvider myCodeDomProvider = CodeDomProvider.CreateProvider("C#");
    [NotNull] private readonly JetProjectResourceService myResourceService;
    /// <summary>
    /// Result of the dialog: a local image, a project resource, or neither, which is the starting
    /// value.
    /// </summary>
    public AddedResourceInfo AddedResource { get; private set; } = new AddedResourceInfo(null, ProjectResource.Empty);
    /// <summary>
    /// One entry per image imported into a project resource file: source path, new resource ID,
    /// target file and the image's assembly-qualified type name.
    /// </summary>
    public List<CreatedProjectResource> CreatedProjectResources { get; } = new List<CreatedProjectResource>();

    /// <summary>
    /// When the project has no resource files, the project-resource radio button is disabled, so
    /// only local images can be chosen.
    /// </summary>
    public JetResourceEditorDialog(IServiceProvider provider)
    {
      myOwner = provider.GetService<WindowsFormsDesignerSurfaceControl>().NotNull("Owner != null");
      InitializeComponent();
      myResourceService = provider.GetService<JetProjectResourceService>().NotNull("ResourceService != null");
      var allResources = myResourceService.GetAllProjectResourceFiles().ToArray<object>();
      if (!allResources.IsEmpty())
      {
        projectResourceComboBox.Items.AddRange(allResources);
      }
      else
      {
        projectResourceRibbonButton.Enabled = false;
      }
    }

    public JetResourceEditorDialog(IServiceProvider provider, Image image)
      : this(provider)
    {
      localResourceRadioButton.Checked = true;
      AddedResource = new AddedResourceInfo(image, ProjectResource.Empty);
      UpdatePreview(image);
      ChangeActiveBlock(true);
    }

    /// <summary>
    /// Checking the radio button and setting the combo box raise their change events, which enable
    /// the project block and fill the field list. Selecting resource.ID then runs the list handler,
    /// which looks the resource up again and previews its image.
    /// </summary>
    public JetResourceEditorDialog(IServiceProvider provider, ProjectResource resource)
      : this(provider)
    {
      projectResourceRibbonButton.Checked = true;
      ChangeActiveBlock(false);
      AddedResource = new AddedResourceInfo(null, resource);
      var file = myResourceService.GetProjectResourceFile(resource.StrongTypeName).NotNull("file != null");
      projectResourceComboBox.SelectedItem = file;
      projectResourceListBox.SelectedItem = resource.ID;
    }

    private void localResourceRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      ChangeActiveBlock(true);
    }

    /// <summary>
    /// Cancelling or an empty file name leaves AddedResource unchanged.
    /// </summary>
    private void importLocalResourceButton_Click(object sender, EventArgs e)
    {
      using (var dialog = new OpenFileDialog())
      {
        dialog.RestoreDirectory = true;
        dialog.Title = "Open";
        dialog.Multiselect = false;
        dialog.Filter = DefaultImageEditor.ImageFilter;
        if (dialog.ShowDialog(myOwner) != DialogResult.OK)
          return;
        if (string.IsNullOrEmpty(dialog.FileName))
          return;
        // The dialog offers image files only; a file that still is not a valid image is ignored.
        Image selectedImage;
        try
        {
          selectedImage = Image.FromFile(dialog.FileName);
        }
        catch (OutOfMemoryException)
        {
          return;
        }
        AddedResource = new AddedResourceInfo(selectedImage, ProjectResource.Empty);
        UpdatePreview(selectedImage);
      }
    }

    private void UpdatePreview(Image selectedImage)
    {
      previewPictureBox.Image = selectedImage;
    }

    private void clearLocalResourceButton_Click(object sender, EventArgs e)
    {
      AddedResource = new AddedResourceInfo(null, ProjectResource.Empty);
      UpdatePreview(null);
    }

    /// <summary>
    /// Selecting the first file raises the combo box's SelectedIndexChanged, which fills the field
    /// list.
    /// </summary>
    private void projectResourceRibbonButton_CheckedChanged(object sender, EventArgs e)
    {
      ChangeActiveBlock(false);
      if (projectResourceComboBox.Items.Count != 0)
        projectResourceComboBox.SelectedItem = projectResourceComboBox.Items[0];
    }

    /// <summary>
    /// Runs on user and programmatic selection alike and needs both a resource file and a string
    /// field name. A name the file cannot resolve yields ProjectResource.Empty.
    /// </summary>
    private void projectResourceListBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (!(projectResourceComboBox.SelectedItem is ProjectResourceFile file))
        return;
      if (!(projectResourceListBox.SelectedItem is string fieldName))
        return;
      var resource = file[fieldName] ?? ProjectResource.Empty;
      AddedResource = new AddedResourceInfo(null, resource);
      UpdatePreview(resource.Image);
    }

    /// <summary>
    /// Each selected image is added to the current resource file, recorded, appended to the list
    /// and selected. Selecting it runs the list handler, so after the loop the last imported image
    /// is AddedResource and in the preview.
    /// </summary>
    private void projectResourceImportButton_Click(object sender, EventArgs e)
    {
      using (var dialog = new OpenFileDialog())
      {
        dialog.RestoreDirectory = true;
        dialog.Title = "Open";
        dialog.Multiselect = true;
        dialog.CheckPathExists = true;
        dialog.Filter = DefaultImageEditor.ImageFilter;
        if (dialog.ShowDialog(myOwner) != DialogResult.OK)
          return;
        if (CollectionUtil.IsNullOrEmpty(dialog.FileNames))
          return;
        if (!(projectResourceComboBox.SelectedItem is ProjectResourceFile file))
          return;
        for (int i = 0; i < dialog.FileNames.Length; i++)
        {
          var resource = Image.FromFile(dialog.FileNames[i]);
          // The name is the safe file name up to its first dot: logo.small.png gives logo, and my
          // icon.png gives my_icon.
          var resourceName = PreprocessName(dialog.SafeFileNames[i]?.Split('.').First());
          var createdResource = file.AddResource(resourceName, resource);
          CreatedProjectResources.Add(new CreatedProjectResource(dialog.FileNames[i], createdResource.ID, file, resource.GetType().AssemblyQualifiedName));
          projectResourceListBox.Items.Add(createdResource.ID);
          projectResourceListBox.SelectedItem = createdResource.ID;
        }
      }
    }

    /// <summary>
    /// A valid C# identifier is returned as is. Otherwise each non-word character becomes an
    /// underscore, and an underscore is prefixed if the result is still invalid: 1st-logo becomes
    /// 1st_logo, which still starts with a digit, so _1st_logo.
    /// </summary>
    [NotNull]
    private string PreprocessName([CanBeNull] string name)
    {
      if (myCodeDomProvider.IsValidIdentifier(name!))
        return name!;
      var newName = namingRule.Replace(name!, @"_");
      return !myCodeDomProvider.IsValidIdentifier(newName) ? "_" + newName : newName;
    }

    /// <summary>
    /// Enables one block only: import and clear for local images, or the file combo box, field list
    /// and import button for project resources.
    /// </summary>
    private void ChangeActiveBlock(bool activateLocalResources)
    {
      importLocalResourceButton.Enabled = activateLocalResources;
      clearLocalResourceButton.Enabled = activateLocalResources;
      projectResourceComboBox.Enabled = !activateLocalResources;
      projectResourceListBox.Enabled = !activateLocalResources;
      projectResourceImportButton.Enabled = !activateLocalResources;
    }

    /// <summary>
    /// The list is cleared first, so it stays empty when no resource file is selected.
    /// </summary>
    private void projectResourceComboBox_SelectionChangeCommitted(object sender, EventArgs e)
    {
      projectResourceListBox.Items.Clear();
      if (projectResourceComboBox.SelectedItem is not ProjectResourceFile file)
        return;
      projectResourceListBox.Items.AddRange(file.GetAllFields().ToArray<object>());
    }

    /// <summary>
    /// Deriving from ImageEditor reaches its protected static CreateFilterEntry, which builds the
    /// image-type filter once for both file dialogs.
    /// </summary>
    private class DefaultImageEditor : ImageEditor
    {
      static readonly ImageEditor ourEditor = new ImageEditor();
      public static readonly string ImageFilter = ImageEditor.CreateFilterEntry(ourEditor);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private IContainer components;
    private GroupBox groupBox1;
    private RadioButton localResourceRadioButton;
    private Button clearLocalResourceButton;
    private Button importLocalResourceButton;
    private RadioButton projectResourceRibbonButton;
    private ComboBox projectResourceComboBox;
    private ListBox projectResourceListBox;
    private Button projectResourceImportButton;
    private PictureBox previewPictureBox;
    private Button cancelButton;
    private Button okButton;

    /// <summary>
    /// The combo box's SelectedIndexChanged is wired to
    /// projectResourceComboBox_SelectionChangeCommitted, so selections set in code refill the field
    /// list too. OK and Cancel close the dialog with their DialogResult.
    /// </summary>
    private void InitializeComponent()
    {
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.projectResourceImportButton = new System.Windows.Forms.Button();
      this.projectResourceListBox = new System.Windows.Forms.ListBox();
      this.projectResourceComboBox = new System.Windows.Forms.ComboBox();
      this.clearLocalResourceButton = new System.Windows.Forms.Button();
      this.importLocalResourceButton = new System.Windows.Forms.Button();
      this.projectResourceRibbonButton = new System.Windows.Forms.RadioButton();
      this.localResourceRadioButton = new System.Windows.Forms.RadioButton();
      this.previewPictureBox = new System.Windows.Forms.PictureBox();
      this.cancelButton = new System.Windows.Forms.Button();
      this.okButton = new System.Windows.Forms.Button();
      this.groupBox1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.projectResourceImportButton);
      this.groupBox1.Controls.Add(this.projectResourceListBox);
      this.groupBox1.Controls.Add(this.projectResourceComboBox);
      this.groupBox1.Controls.Add(this.clearLocalResourceButton);
      this.groupBox1.Controls.Add(this.importLocalResourceButton);
      this.groupBox1.Controls.Add(this.projectResourceRibbonButton);
      this.groupBox1.Controls.Add(this.localResourceRadioButton);
      this.groupBox1.Location = new System.Drawing.Point(12, 12);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(459, 867);
      this.groupBox1.TabIndex = 0;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Resource context";
      // 
      // projectResourceImportButton
      // 
      this.projectResourceImportButton.Enabled = false;
      this.projectResourceImportButton.Location = new System.Drawing.Point(21, 773);
      this.projectResourceImportButton.Name = "projectResourceImportButton";
      this.projectResourceImportButton.Size = new System.Drawing.Size(179, 67);
      this.projectResourceImportButton.TabIndex = 6;
      this.projectResourceImportButton.Text = "Import...";
      this.projectResourceImportButton.UseVisualStyleBackColor = true;
      this.projectResourceImportButton.Click += new System.EventHandler(this.projectResourceImportButton_Click);
      // 
      // projectResourceListBox
      // 
      this.projectResourceListBox.Enabled = false;
      this.projectResourceListBox.FormattingEnabled = true;
      this.projectResourceListBox.ItemHeight = 32;
      this.projectResourceListBox.Location = new System.Drawing.Point(21, 431);
      this.projectResourceListBox.Name = "projectResourceListBox";
      this.projectResourceListBox.Size = new System.Drawing.Size(383, 324);
      this.projectResourceListBox.TabIndex = 5;
      this.projectResourceListBox.SelectedIndexChanged += new System.EventHandler(this.projectResourceListBox_SelectedIndexChanged);
      // 
      // projectResourceComboBox
      // 
      this.projectResourceComboBox.Enabled = false;
      this.projectResourceComboBox.FormattingEnabled = true;
      this.projectResourceComboBox.Location = new System.Drawing.Point(21, 361);
      this.projectResourceComboBox.Name = "projectResourceComboBox";
      this.projectResourceComboBox.Size = new System.Drawing.Size(383, 40);
      this.projectResourceComboBox.TabIndex = 4;
      this.projectResourceComboBox.SelectedIndexChanged += new System.EventHandler(this.projectResourceComboBox_SelectionChangeCommitted);
      // 
      // clearLocalResourceButton
      // 
      this.clearLocalResourceButton.Enabled = false;
      this.clearLocalResourceButton.Location = new System.Drawing.Point(225, 119);
      this.clearLocalResourceButton.Name = "clearLocalResourceButton";
      this.clearLocalResourceButton.Size = new System.Drawing.Size(179, 67);
      this.clearLocalResourceButton.TabIndex = 3;
      this.clearLocalResourceButton.Text = "Clear";
      this.clearLocalResourceButton.UseVisualStyleBackColor = true;
      this.clearLocalResourceButton.Click += new System.EventHandler(this.clearLocalResourceButton_Click);
      // 
      // importLocalResourceButton
      // 
      this.importLocalResourceButton.Enabled = false;
      this.importLocalResourceButton.Location = new System.Drawing.Point(21, 119);
      this.importLocalResourceButton.Name = "importLocalResourceButton";
      this.importLocalResourceButton.Size = new System.Drawing.Size(179, 67);
      this.importLocalResourceButton.TabIndex = 2;
      this.importLocalResourceButton.Text = "Import...";
      this.importLocalResourceButton.UseVisualStyleBackColor = true;
      this.importLocalResourceButton.Click += new System.EventHandler(this.importLocalResourceButton_Click);
      // 
      // projectResourceRibbonButton
      // 
      this.projectResourceRibbonButton.Location = new System.Drawing.Point(21, 305);
      this.projectResourceRibbonButton.Name = "projectResourceRibbonButton";
      this.projectResourceRibbonButton.Size = new System.Drawing.Size(384, 38);
      this.projectResourceRibbonButton.TabIndex = 1;
      this.projectResourceRibbonButton.TabStop = true;
      this.projectResourceRibbonButton.Text = "Project resource file:";
      this.projectResourceRibbonButton.UseVisualStyleBackColor = true;
      this.projectResourceRibbonButton.CheckedChanged += new System.EventHandler(this.projectResourceRibbonButton_CheckedChanged);
      // 
      // localResourceRadioButton
      // 
      this.localResourceRadioButton.Location = new System.Drawing.Point(21, 52);
      this.localResourceRadioButton.Name = "localResourceRadioButton";
      this.localResourceRadioButton.Size = new System.Drawing.Size(384, 38);
      this.localResourceRadioButton.TabIndex = 0;
      this.localResourceRadioButton.TabStop = true;
      this.localResourceRadioButton.Text = "Local resource:";
      this.localResourceRadioButton.UseVisualStyleBackColor = true;
      this.localResourceRadioButton.CheckedChanged += new System.EventHandler(this.localResourceRadioButton_CheckedChanged);
      // 
      // previewPictureBox
      // 
      this.previewPictureBox.BackColor = System.Drawing.SystemColors.ControlDark;
      this.previewPictureBox.Location = new System.Drawing.Point(477, 29);
      this.previewPictureBox.Name = "previewPictureBox";
      this.previewPictureBox.Size = new System.Drawing.Size(611, 850);
      this.previewPictureBox.TabIndex = 1;
      this.previewPictureBox.TabStop = false;
      // 
      // cancelButton
      // 
      this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelButton.Location = new System.Drawing.Point(931, 919);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(171, 68);
      this.cancelButton.TabIndex = 2;
      this.cancelButton.Text = "Cancel";
      this.cancelButton.UseVisualStyleBackColor = true;
      // 
      // okButton
      // 
      this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.okButton.Location = new System.Drawing.Point(710, 919);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(171, 68);
      this.okButton.TabIndex = 3;
      this.okButton.Text = "OK";
      this.okButton.UseVisualStyleBackColor = true;
      // 
      // JetResourceEditorDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(13F, 32F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1133, 1009);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.previewPictureBox);
      this.Controls.Add(this.groupBox1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.Name = "JetResourceEditorDialog";
      this.Text = "Resource editor";
      this.groupBox1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
