/*
 * A grid lets the user edit a change-signature parameter list. It has three columns: type, name
 * and modifier. Each row's Tag holds its ChangeSignatureParameter, and rows store no cell values
 * of their own. Cells are read from the parameter in OnGetNodeDisplayValue. Edits are written back
 * to it in OnCellValueChanged, which then asks the owner page to refresh its UI. The modifier
 * column picks its editor per row. UpdateFromModel rebuilds all rows from the model while keeping
 * the selection and focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Application.UI.Components;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Refactorings.ChangeSignature;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  public class ParametersListControl : SafeTreeList
  {
    private readonly RepositoryItemComboBox myEmptyComboBox;
    private readonly RepositoryItemComboBox myItemComboBox;
    /// <summary>
    /// Same as myItemComboBox but with the params keyword added. Only the last row gets it.
    /// </summary>
    private readonly RepositoryItemComboBox myItemComboBoxWithParams;
    /// <summary>
    /// Read-only and disabled. Shown in the modifier cell of the first row when the model reports
    /// HadThis, so that modifier cannot be changed.
    /// </summary>
    private readonly RepositoryItemTextEdit myRepositoryItemDisabledTextEdit;
    private readonly RepositoryItemTextEdit myRepositoryItemTextEdit;
    /// <summary>
    /// Told to update its UI after every cell edit.
    /// </summary>
    private readonly IChangeSignaturePage myOwnerPage;
    private readonly ChangeSignatureModel myModel;

    public ParametersListControl(ChangeSignatureModel model, IChangeSignaturePage page)
      : base(Shell.Instance.GetComponent<IUIApplication>())
    {
      myOwnerPage = page;
      if (model == null)
        throw new ArgumentNullException("model");
      myModel = model;

      myRepositoryItemTextEdit = new RepositoryItemTextEdit();
      myRepositoryItemTextEdit.BeginInit();
      myRepositoryItemTextEdit.AutoHeight = false;
      myRepositoryItemTextEdit.EndInit();

      myRepositoryItemDisabledTextEdit = new RepositoryItemTextEdit();
      myRepositoryItemDisabledTextEdit.BeginInit();
      myRepositoryItemDisabledTextEdit.AutoHeight = false;
      myRepositoryItemDisabledTextEdit.Enabled = false;
      myRepositoryItemDisabledTextEdit.ReadOnly = true;
      myRepositoryItemDisabledTextEdit.EndInit();

      // Keywords come from the model, so the combos show the language's own spelling of each
      // modifier.
      string refKeyword = myModel.GetParameterKindDescription(ParameterKind.REFERENCE, false, false, false);
      string outKeyword = myModel.GetParameterKindDescription(ParameterKind.OUTPUT, false, false, false);
      string paramsKeyword = myModel.GetParameterKindDescription(ParameterKind.VALUE, true, false, false);
      string optionalKeyword = myModel.GetOptionalDescription();

      myEmptyComboBox = CreateModifiersCombo("<none>");

      myItemComboBox = CreateModifiersCombo("<none>", refKeyword, outKeyword, optionalKeyword);
      myItemComboBoxWithParams = CreateModifiersCombo("<none>", refKeyword, outKeyword, paramsKeyword, optionalKeyword);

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
      OptionsSelection.MultiSelect = false;

      // Registers the in-place editors with the control so they can serve as column or per-cell
      // editors.
      RepositoryItems.AddRange(new RepositoryItem[] {myRepositoryItemTextEdit, myItemComboBox, myEmptyComboBox, myItemComboBoxWithParams, myRepositoryItemDisabledTextEdit});
      ShowButtonMode = ShowButtonModeEnum.Default;
      // Rows are appended with empty value lists, so these handlers are the only link between
      // cells and the parameter objects.
      GetNodeDisplayValue += OnGetNodeDisplayValue;
      CellValueChanged += OnCellValueChanged;
      GetCustomNodeCellEdit += OnGetCustomNodeCellEdit;
      TreeListColumn col0 = new TreeListColumn
      {
        Caption = "Type",
        VisibleIndex = 0,
        Options = ColumnOptions.CanEdit | ColumnOptions.CanFocus,
        ColumnEdit = myRepositoryItemTextEdit
      };

      TreeListColumn col1 = new TreeListColumn
      {
        Caption = "Name",
        VisibleIndex = 1,
        Options = ColumnOptions.CanEdit | ColumnOptions.CanFocus,
        ColumnEdit = myRepositoryItemTextEdit
      };

      // Has no fixed ColumnEdit. OnGetCustomNodeCellEdit chooses the modifier editor per row.
      TreeListColumn col2 = new TreeListColumn
      {
        Caption = "Modifier",
        VisibleIndex = 2,
        Options = ColumnOptions.CanEdit | ColumnOptions.CanFocus
      };


      // The handlers switch on AbsoluteIndex 0, 1 and 2, so columns must be added in this order.
      Columns.AddRange(new[] {col0, col1, col2});
      // Runs after the columns exist, so the new rows get all three cells.
      PopulateList();
    }

    /// <summary>
    /// Builds a drop-down of fixed choices. Null entries are skipped, so a keyword the model
    /// returns as null adds no blank item.
    /// </summary>
    private static RepositoryItemComboBox CreateModifiersCombo(params string[] values)
    {
      RepositoryItemComboBox combo = new RepositoryItemComboBox();
      combo.BeginInit();
      combo.AutoHeight = false;
      combo.AllowFocused = false;
      combo.Buttons.AddRange(new[] {new EditorButton(ButtonPredefines.Combo)});
      combo.ImmediatePopup = true;
      // The text cannot be typed. Only listed values can be picked.
      combo.TextEditStyle = TextEditStyles.DisableTextEditor;
      combo.Style.HAlignment = HorzAlignment.Center;
      combo.Style.Options |= StyleOptions.UseHorzAlignment | StyleOptions.UseVertAlignment;
      combo.HotTrackDropDownItems = true;
      foreach (string value in values)
      {
        if (value != null)
          combo.Items.Add(value);
      }
      combo.EndInit();
      return combo;
    }

    /// <summary>
    /// Tab and Shift+Tab move between columns of the focused row instead of leaving the control.
    /// For example, Tab at column 2 fails `index &lt; Columns.Count - 1` (2 &lt; 2), so the key
    /// falls through to the base handling.
    /// </summary>
    protected override bool ProcessDialogKey(Keys keyData)
    {
      if (keyData == Keys.Tab || keyData == (Keys.Tab | Keys.Shift))
      {
        if (FocusedNode != null)
        {
          var isEdit = ActiveEditor != null;
          int index = FocusedColumn.AbsoluteIndex;

          if (keyData == Keys.Tab && index < Columns.Count - 1
              || keyData == (Keys.Tab | Keys.Shift) && index > 0)
          {
            if (isEdit)
            {
              // The pending edit is posted only when the active editor validates.
              if (ActiveEditor.DoValidate())
                PostEditor();
            }

            FocusedColumn = Columns[keyData == Keys.Tab ? index + 1 : index - 1];

            // Reopens an editor in the new column, so typing continues cell to cell.
            if (isEdit)
              ShowEditor();

            return true;
          }
        }
      }

      return base.ProcessDialogKey(keyData);
    }

    /// <summary>
    /// Only the modifier column is customised. For example, with HadThis and three rows, row 0 gets
    /// the disabled text edit, row 1 the plain combo, and row 2 the combo with params.
    /// </summary>
    private void OnGetCustomNodeCellEdit(object sender, GetCustomNodeCellEditEventArgs e)
    {
      if (e.Column.AbsoluteIndex == 2)
      {
        if (myModel.ModifiersAreAllowed)
        {
          if (myModel.HadThis && GetNodeIndex(e.Node) == 0)
            e.RepositoryItem = myRepositoryItemDisabledTextEdit;
          else
            e.RepositoryItem = GetNodeIndex(e.Node) == Nodes.Count - 1 ? myItemComboBoxWithParams : myItemComboBox;
        }
        else
          e.RepositoryItem = myEmptyComboBox;
      }
    }

    private void PopulateList()
    {
      BeginUpdate();
      foreach (var parameter in myModel.ChangeSignatureParameters)
      {
        // The empty value list leaves the row with no cell data. The parameter in Tag supplies
        // everything.
        this.AppendNode(EmptyList<object>.InstanceList, null).Tag = parameter;
      }
      
      EndUpdate();
    }

    /// <summary>
    /// Records the selected and focused rows by their Tag objects, clears and repopulates the rows,
    /// then restores both. Only parameters whose instances are still in the model's list get their
    /// selection or focus back.
    /// </summary>
    public void UpdateFromModel()
    {
      BeginUpdate();

      JetHashSet<object> selectedTags = new JetHashSet<object>();
      foreach (TreeListNode node in Selection)
        selectedTags.Add(node.Tag);

      object focusedTag = FocusedNode == null ? null : FocusedNode.Tag;
      Nodes.Clear();
      PopulateList();

      foreach (TreeListNode node in Nodes)
      {
        if (selectedTags.Contains(node.Tag))
          node.Selected = true;
        if (node.Tag == focusedTag)
          FocusedNode = node;
      }

      EndUpdate();
    }

    /// <summary>
    /// Casts the new value to string and stores it on the row's parameter by column index. It then
    /// updates the owner page and repaints, so other cells show any values the model changed.
    /// </summary>
    private void OnCellValueChanged(object sender, CellValueChangedEventArgs e)
    {
      ChangeSignatureParameter parameter = (ChangeSignatureParameter)e.Node.Tag;
      switch (e.Column.AbsoluteIndex)
      {
          case 0:
          parameter.TypeName = (string) e.Value;
          break;
          case 1:
          parameter.ParameterName = (string) e.Value;
          break;
          case 2:
          parameter.ParameterModifierString = (string) e.Value;
          break;
      }

      myOwnerPage.UpdateUI(true);
      Refresh();
    }

    /// <summary>
    /// Static because everything it needs comes from the event arguments. It returns the parameter
    /// property that matches the column.
    /// </summary>
    private static void OnGetNodeDisplayValue(object sender, GetNodeDisplayValueEventArgs e)
    {
      ChangeSignatureParameter parameter = (ChangeSignatureParameter)e.Node.Tag;
      switch (e.Column.AbsoluteIndex)
      {
          case 0:
          e.Value = parameter.TypeName;
          break;
          case 1:
          e.Value = parameter.ParameterName;
          break;
          case 2:
          e.Value = parameter.ParameterModifierString;
          break;
      }
    }
  }
}
