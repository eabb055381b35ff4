/*
 * Shows the parameters of an extract-method model as a flat, editable grid with four columns: a
 * pass checkbox, an editable name, and a read-only type and modifier. Each row stores its
 * parameter object in Tag, and no cell values are stored in the grid. Display values are read from
 * the model on demand by column index. Edits are written back to the parameter objects and then
 * raise ModelUpdated. Moving a row reorders the model and rebuilds all rows through UpdateList.
 * FocusChanged fires after focus moves or rows are rebuilt, so callers can re-read MoveUpEnabled
 * and MoveDownEnabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Application;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Validation;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Refactorings.ExtractMethod;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  internal class VbParametersListControl : SafeTreeList
  {
    /// <summary>
    /// Source of the rows: UpdateList reads its OrderedContent, and moves and cell edits change its
    /// parameters directly.
    /// </summary>
    private readonly IExtractMethod myExtractMethod;
    /// <summary>
    /// Language passed to DeclaredElementPresenter when the modifier column formats a parameter's
    /// Kind.
    /// </summary>
    private readonly PsiLanguageType myLanguageType;
    /// <summary>
    /// Editor for the pass column; its CheckedChanged handler commits the value at once instead of
    /// waiting for the editor to close.
    /// </summary>
    private readonly RepositoryItemCheckEdit myRepositoryCheckBox;
    /// <summary>
    /// Editor for the name column; its highlight colours apply until OnShownEditor swaps in window
    /// colours for the open editor.
    /// </summary>
    private readonly RepositoryItemTextEdit myRepositoryItemTextEdit;
    private IValidator myValidator;

    /// <summary>
    /// FocusedNode must be non-null, which MoveUpEnabled checks. After the model moves the
    /// parameter, UpdateList refocuses the same parameter object at its new row.
    /// </summary>
    public void MoveUp()
    {
      ExtractMethodParameter parameter = (ExtractMethodParameter) FocusedNode.Tag;
      myExtractMethod.Parameters.MoveUp(parameter);
      UpdateList();
    }

    public void MoveDown()
    {
      ExtractMethodParameter parameter = (ExtractMethodParameter) FocusedNode.Tag;
      myExtractMethod.Parameters.MoveDown(parameter);
      UpdateList();
    }

    /// <summary>
    /// With three rows, focus on row 0 gives false and focus on row 1 gives true.
    /// </summary>
    public bool MoveUpEnabled
    {
      get
      {
        return FocusedNode != null && Nodes.IndexOf(FocusedNode) > 0;
      }
    }

    /// <summary>
    /// With three rows, focus on row 2 tests 2 &lt; 2 and gives false; an empty list has no focused
    /// node and gives false.
    /// </summary>
    public bool MoveDownEnabled
    {
      get
      {
        return FocusedNode != null && Nodes.IndexOf(FocusedNode) < Nodes.Count - 1;
      }
    }

    public VbParametersListControl(IExtractMethod extractMethod, PsiLanguageType languageType) : base(Shell.Instance.GetComponent<IUIApplication>())
    {
      myExtractMethod = extractMethod;
      myLanguageType = languageType;
      myRepositoryCheckBox = new RepositoryItemCheckEdit();
      myRepositoryCheckBox.BeginInit();
      myRepositoryCheckBox.AutoHeight = false;
      myRepositoryCheckBox.CheckedChanged += MyRepositoryCheckBox_OnCheckedChanged;
      myRepositoryCheckBox.EndInit();

      myRepositoryItemTextEdit = new RepositoryItemTextEdit();
      myRepositoryItemTextEdit.BeginInit();
      myRepositoryItemTextEdit.AutoHeight = false;
      myRepositoryItemTextEdit.Style.ForeColor = SystemColors.HighlightText;
      myRepositoryItemTextEdit.Style.BackColor = SystemColors.Highlight;
      myRepositoryItemTextEdit.EndInit();

      ShownEditor += OnShownEditor;
      HiddenEditor += OnHiddenEditor;
      ValidatingEditor += OnValidatingEditor;

      OptionsView.ShowButtons = false;
      OptionsView.ShowRoot = false;
      OptionsView.AutoWidth = true;
      OptionsView.ShowColumns = true;
      OptionsView.ShowIndicator = false;
      OptionsView.ShowHorzLines = true;
      OptionsView.ShowVertLines = true;
      OptionsView.ShowFocusedFrame = false;

      OptionsBehavior.Editable = true;
      OptionsBehavior.AutoSelectAllInEditor = true;
      OptionsBehavior.CloseEditorOnLostFocus = true;
      OptionsBehavior.ShowToolTips = true;

      // Registering the editors here lets the columns below use them as ColumnEdit.
      RepositoryItems.AddRange(new RepositoryItem[] {myRepositoryCheckBox, myRepositoryItemTextEdit});

      ShowButtonMode = ShowButtonModeEnum.Default;
      GetNodeDisplayValue += OnGetNodeDisplayValue;
      CellValueChanged += OnCellValueChanged;

      // Handlers identify columns by AbsoluteIndex: 0 is pass, 1 is name, 2 is type and 3 is
      // modifier, following the order of Columns.AddRange.
      TreeListColumn checkColumn = new TreeListColumn
                                     {
                                       Options = ColumnOptions.FixedWidth | ColumnOptions.CanFocused,
                                       VisibleIndex = 0,
                                       Width = 20,
                                       ColumnEdit = myRepositoryCheckBox
                                     };

      TreeListColumn nameColumn = new TreeListColumn
                                    {
                                      Caption = "Name",
                                      VisibleIndex = 1,
                                      Options = ColumnOptions.CanResized | ColumnOptions.CanFocused,
                                      ColumnEdit = myRepositoryItemTextEdit
                                    };

      TreeListColumn typeColumn = new TreeListColumn
                                    {
                                      Caption = "Type",
                                      VisibleIndex = 2,
                                      Options = ColumnOptions.CanResized | ColumnOptions.ReadOnly
                                    };

      TreeListColumn modifierColumn = new TreeListColumn
                                        {
                                          Caption = "Modifier",
                                          VisibleIndex = 3,
                                          Options = ColumnOptions.CanResized | ColumnOptions.ReadOnly
                                        };

      Columns.AddRange(new TreeListColumn[] { checkColumn, nameColumn, typeColumn, modifierColumn});

      // The first fill happens before FocusedNodeChanged is hooked, so setting focus here does not
      // go through OnFocusedNodeChanged.
      UpdateList();

      FocusedNodeChanged += OnFocusedNodeChanged;

    }

    private void OnFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
    {
      if (FocusChanged != null)
        FocusChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Writes the value to every selected row, not only the edited one: a bool for column 0 and a
    /// string for column 1. Refresh then re-reads all cells from the model.
    /// </summary>
    private void OnCellValueChanged(object sender, CellValueChangedEventArgs e)
    {
      foreach (TreeListNode node in Selection)
      {
        ExtractMethodParameter parameter = (ExtractMethodParameter) node.Tag;

        if (e.Column.AbsoluteIndex == 0)
          parameter.Pass = (bool) e.Value;

        if (e.Column.AbsoluteIndex == 1)
          parameter.Name = (string) e.Value;
      }
      InvokeModelUpdated();
      Refresh();
    }


    public event EventHandler FocusChanged;


    public event EventHandler ModelUpdated;

    private void MyRepositoryCheckBox_OnCheckedChanged(object sender, EventArgs e)
    {
      // Posting the editor value raises CellValueChanged, so a checkbox click reaches the model
      // immediately.
      PostEditor();
      Focus();
    }

    public void UpdateList()
    {
      // Focus is restored by object reference, so it follows a parameter that MoveUp or MoveDown
      // has shifted to another position.
      ExtractMethodParameter preserveSelection = null;
      if (FocusedNode != null) preserveSelection = (ExtractMethodParameter) FocusedNode.Tag;

      // BeginUpdate and EndUpdate batch the clear and refill into a single repaint.
      BeginUpdate();
      Nodes.Clear();
      foreach (ExtractMethodParameter extractMethodParam in myExtractMethod.Parameters.OrderedContent)
      {
        // Nodes carry no data of their own; OnGetNodeDisplayValue supplies every cell from Tag.
        TreeListNode node = AppendNode(EmptyList<object>.InstanceList, null);
        node.Tag = extractMethodParam;
        if (extractMethodParam == preserveSelection) FocusedNode = node;
      }
      EndUpdate();
      if (FocusChanged != null) FocusChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Called for each cell the grid paints, so cells show the model's current values after any
    /// refresh.
    /// </summary>
    private void OnGetNodeDisplayValue(object sender, GetNodeDisplayValueEventArgs e)
    {
      ExtractMethodParameter parameter = (ExtractMethodParameter)e.Node.Tag;
      switch (e.Column.AbsoluteIndex)
      {
        case 0:
          e.Value = parameter.Pass;
          break;
        case 1:
          e.Value = parameter.Name;
          break;
        case 2:
          e.Value = parameter.TypePresented;
          break;
        case 3:
          e.Value = DeclaredElementPresenter.Format(myLanguageType, parameter.Kind);
          break;
      }
    }

    private void InvokeModelUpdated()
    {
      if (ModelUpdated != null)
        ModelUpdated(this, EventArgs.Empty);
    }

    private void OnHiddenEditor(object sender, EventArgs e)
    {
      if (FocusedColumn != null && FocusedColumn.AbsoluteIndex == 2)
      {
        IFormValidator formValidator = Shell.Instance.GetComponent<FormValidators>().GetOrCreate(this);
        if (myValidator != null)
          formValidator.Validators.Remove(myValidator);
      }
    }

    private void OnValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
    {
      // Supplies the message shown when the name editor's value is rejected.
      if (FocusedColumn != null && FocusedColumn.AbsoluteIndex == 1)
        e.ErrorText = "Parameter name should be a valid identifier";
    }

    private void OnShownEditor(object sender, EventArgs e)
    {
      myValidator = null;
      // Only the name editor gets window colours, overriding the highlight colours set on its
      // repository item while the user types.
      if (FocusedColumn != null && FocusedColumn.AbsoluteIndex == 1)
      {
        ActiveEditor.BackColor = SystemColors.Window;
        ActiveEditor.ForeColor = SystemColors.WindowText;
      }
    }
  }
}
