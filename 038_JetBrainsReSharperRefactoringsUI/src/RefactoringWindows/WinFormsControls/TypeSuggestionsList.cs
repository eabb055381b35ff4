/*
 * Editable two-column tree list where the user picks a resolution for each unresolved type from
 * that type's own combo box. PopulateList adds one node per type and tags it with its
 * UnresolvedDeclaredType. For each node it registers a combo of the type's candidates, keyed by
 * that type. The edit, display and show-editor handlers all read the Tag back and cast it. A
 * committed value sets Resolution, and Changed is raised through the shell's reentrancy guard,
 * followed by a refresh.
 */
using System;
using System.Collections;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Application.UI.Components;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using JetBrains.DocumentModel;
using JetBrains.ReSharper.Feature.Services.Psi;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Caches;
using JetBrains.ReSharper.Refactorings.ChangeSignature;
using JetBrains.ReSharper.Refactorings.ChangeSignature.Impl;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.TextControl;
using JetBrains.UI.Image;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  internal class TypeSuggestionsList : SafeTreeList
  {
    /// <summary>
    /// Raised, deferred through the reentrancy guard, after every committed cell value. The hosting
    /// window subscribes its validator here.
    /// </summary>
    public event Action Changed;

    private readonly UnresolvedTypeFactory myUnresolvedTypeFactory;
    private readonly RepositoryItemTextEdit myRepositoryItemTextEdit;
    /// <summary>
    /// Maps each UnresolvedDeclaredType, which is also a node Tag, to the combo box editor built
    /// for it in PopulateList.
    /// </summary>
    private readonly Hashtable myRepositoryItems = new Hashtable();

    public TypeSuggestionsList(UnresolvedTypeFactory unresolvedTypeFactory, IUIApplication environment) : base(environment)
    {
      myUnresolvedTypeFactory = unresolvedTypeFactory;

      myRepositoryItemTextEdit = new RepositoryItemTextEdit();
      myRepositoryItemTextEdit.BeginInit();
      myRepositoryItemTextEdit.AutoHeight = false;
      myRepositoryItemTextEdit.EndInit();

      // No expand buttons or root lines appear, so the nodes display as a flat grid.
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

      OptionsSelection.MultiSelect = false;

      RepositoryItems.AddRange(new RepositoryItem[] { myRepositoryItemTextEdit });
      ShowButtonMode = ShowButtonModeEnum.Default;
      GetNodeDisplayValue += OnGetNodeDisplayValue;
      CellValueChanged += OnCellValueChanged;
      CustomNodeCellEdit += OnGetCustomNodeCellEdit;
      ShowingEditor += OnShowingEditor;

      // Column 0 is read-only and cannot take focus. Together with the focusable Name column, this
      // means only column 1 can be edited.
      var typeColumn = new TreeListColumn
        {
          Caption = @"Type",
          VisibleIndex = 0,
          OptionsColumn =
          {
            ReadOnly = true,
            AllowFocus = false,
            AllowSize = true,
          },
          ColumnEdit = myRepositoryItemTextEdit
        };

      var nameColumn = new TreeListColumn
        {
          Caption = @"Name",
          VisibleIndex = 1,
          OptionsColumn =
          {
            AllowFocus = true,
            AllowSize = true
          },
        };

      Columns.AddRange(new[] { typeColumn, nameColumn });

      // PopulateList runs last, because the nodes need the columns and handlers above to already
      // be in place.
      PopulateList();
    }

    private void OnShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (FocusedColumn == null)
        return;

      if (FocusedNode == null)
        return;

      // The Tag was set in PopulateList. Types with no candidates never open an editor, so their
      // row stays fixed.
      var unresolvedType = (UnresolvedDeclaredType)FocusedNode.Tag;

      if (unresolvedType.Candidates.Count == 0)
        e.Cancel = true;
    }

    private void OnGetCustomNodeCellEdit(object sender, GetCustomNodeCellEditEventArgs e)
    {
      // Only column 1 gets a per-node combo. Its lookup uses the node's UnresolvedDeclaredType as
      // the Hashtable key.
      if (e.Column.AbsoluteIndex != 1)
        return;

      e.RepositoryItem = (RepositoryItem)myRepositoryItems[e.Node.Tag];
    }

    private void OnCellValueChanged(object sender, CellValueChangedEventArgs e)
    {
      var unresolvedType = (UnresolvedDeclaredType)e.Node.Tag;
      var newTypeName = e.Value as string;

      if (newTypeName != null)
      {
        // A string value is looked up by short name in the full library symbol scope. Each
        // ITypeElement found is assigned in turn, so the last match wins. For example, if "Foo"
        // exists in two namespaces, Resolution ends up as the second one enumerated.
        var symbolScope = myUnresolvedTypeFactory.Solution.GetPsiServices().Symbols.GetSymbolScope(LibrarySymbolScope.FULL, true);
        var elements = symbolScope.GetElementsByShortName(newTypeName);
        foreach (var element in elements)
        {
          var declaredElement = element as ITypeElement;
          if (declaredElement != null)
            unresolvedType.Resolution = declaredElement;
        }
      }
      else
      {
        var typeElement = e.Value as ITypeElement;
        // A picked ITypeElement is assigned later through the reentrancy guard. The assignment
        // runs under a read lock and a compilation context, and the list refreshes afterward.
        if (typeElement != null)
          Shell.Instance.Invocator.ReentrancyGuard.ExecuteOrQueue("TypeSuggestionsList.OnCellValueChanged",
                                                                   () =>
                                                                        {
                                                                          using (ReadLockCookie.Create())
                                                                          using (CompilationContextCookie.GetExplicitUniversalContextIfNotSet())
                                                                            unresolvedType.Resolution = typeElement;
                                                                          Refresh();
                                                                        });
      }

      // Changed also runs deferred and under a read lock. The refresh after it shows any state the
      // handler changed.
      if (Changed != null)
      {
        Shell.Instance.Invocator.ReentrancyGuard.ExecuteOrQueue("TypeSuggestionsList.OnCellValueChanged",
                                                                 () =>
                                                                      {
                                                                        using (ReadLockCookie.Create())
                                                                          Changed();
                                                                        Refresh();
                                                                      });
      }

      // This immediate refresh redraws the row now. The queued refreshes run again once the
      // deferred work has finished.
      Refresh();
    }

    private static void OnGetNodeDisplayValue(object sender, GetNodeDisplayValueEventArgs e)
    {
      var unresolvedType = (UnresolvedDeclaredType)e.Node.Tag;

      // Column 0 shows the UnresolvedDeclaredType object itself. Column 1 shows the chosen
      // Resolution, or a placeholder when there are no candidates to choose from.
      switch (e.Column.AbsoluteIndex)
      {
        case 0:
          e.Value = unresolvedType;
          break;
        case 1:
          e.Value = unresolvedType.Candidates.Count == 0 ? "<Cannot be resolved>" : unresolvedType.Resolution;
          break;
      }
    }

    private void PopulateList()
    {
      // BeginUpdate and EndUpdate wrap the loop, so the tree redraws once and not once per added
      // node.
      BeginUpdate();

      foreach (var unresolvedType in myUnresolvedTypeFactory.UnresolvedTypes)
      {
        // Types with exactly one candidate get no row. Only types with zero or several candidates
        // are shown.
        if (unresolvedType.Candidates.Count == 1)
          continue;

        var treeListNode = AppendNode(EmptyList<object>.InstanceList, null);
        treeListNode.Tag = unresolvedType;
        if (unresolvedType.Candidates.Count < 0)
          continue;

        // Each type gets its own combo box, filled with its candidates. It is added to the tree's
        // RepositoryItems and to myRepositoryItems, so OnGetCustomNodeCellEdit can return it for
        // the Name cell.
        var repositoryItemComboBox = new RepositoryItemComboBox();
        repositoryItemComboBox.BeginInit();
        repositoryItemComboBox.AutoHeight = true;
        repositoryItemComboBox.AutoHeight = false;
        repositoryItemComboBox.AllowFocused = false;
        repositoryItemComboBox.Buttons.AddRange(new[]
          {
            new EditorButton(ButtonPredefines.Combo)
          });
        repositoryItemComboBox.ImmediatePopup = true;
        // Hiding the text editor means a value can only be chosen from the list, not typed in.
        // ImmediatePopup opens that list as soon as the editor is shown.
        repositoryItemComboBox.TextEditStyle = TextEditStyles.HideTextEditor;
        repositoryItemComboBox.Style.HAlignment = HorzAlignment.Center;
        repositoryItemComboBox.Style.Options |= StyleOptions.WordWrap | StyleOptions.UseHorzAlignment;
        repositoryItemComboBox.HotTrackItems = true;
        foreach (var candidate in unresolvedType.Candidates)
        {
          repositoryItemComboBox.Items.Add(candidate);
        }
        repositoryItemComboBox.EndInit();
        RepositoryItems.Add(repositoryItemComboBox);
        myRepositoryItems.Add(unresolvedType, repositoryItemComboBox);
      }

      EndUpdate();
    }
  }
}
