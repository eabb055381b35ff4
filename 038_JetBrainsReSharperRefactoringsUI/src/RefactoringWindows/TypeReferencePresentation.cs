/*
 * Shows a type reference in a problem tree. Until it is checked, the type argument is a
 * placeholder. Once checked, it shows the type parameter name taken from its
 * AddTypeFixPresentation and rebuilds its children from ExecuteFix.
 */
#region

using System;
using JetBrains.ReSharper.Refactorings.Common;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;
using JetBrains.Util;
using System.Collections.Generic;
using DevExpress.XtraTreeList;
using JetBrains.Annotations;
using System.Collections.ObjectModel;

#endregion

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  internal class TypeReferencePresentation : ProblemNodePresentation
  {
    private String myTypeReferenceText;
    private readonly String myDeclaredElementName = "";
    public TypeReferencePresentation(ProblemNode owner) : base(owner)
    {
      // The tree node's text is captured once and reused for every later label.
      myDeclaredElementName = owner.TreeNode.GetText();
      TypeReferenceText = (owner.TreeNode.GetText() + "<...>");
    }

    public RichText TypeOwner { get; set; }
    public RichText TypeReferenceText
    {
      get { return myTypeReferenceText; }
      set
      {
        // Compares by string form, so setting equal text raises no change notification.
        if ((string) value == myTypeReferenceText) return;
        myTypeReferenceText = (string) value;
        OnPropertyChanged("TypeReferenceText");
      }
    }

    protected override void SetPresentation()
    {
      // Expects FixPresenter to be an AddTypeFixPresentation. For example, "Foo" with parameter
      // "T" shows "Foo< T>", and "Foo<...>" when unchecked.
      if (myChecked)
      {
        var typeFixPresentation = FixPresenter as AddTypeFixPresentation;
        TypeReferenceText = myDeclaredElementName + "< " + typeFixPresentation.TypeParameterName + ">";
        AdditionalText = new RichText().Append(" :").Append(FixPresenter.SelectedText);
      }
      else
      {
        TypeReferenceText = myDeclaredElementName + "<...>";
        AdditionalText = "";
      }
      ObservableCollection<object> col = null;
      // The test shell runs the fix directly; otherwise it runs under a guarded read lock.
      if (Shell.Instance.IsTestShell)
      {
        col = ExecuteFix();
      }
      else
      {
        ReadLockCookie.GuardedExecute(() => { col = ExecuteFix(); });
      }

      ((ObservableCollection<object>) Children).Clear();
      if (col == null) return;
      (Children as ObservableCollection<object>).AddRange(col);
    }

    public override void ResetPresentation()
    {
    }

    protected override void DropPresentation()
    {
    }
  }

  /// <summary>
  /// A fix with a fixed label whose type parameter name only derived classes can set.
  /// </summary>
  public class AddTypeFixPresentation : FixPresentation
  {
    public AddTypeFixPresentation(FixNode node, ProblemNodePresentation callpresentation)
      : base(node, callpresentation)
    {
      Text = "Add same type";
    }

    public RichText TypeParameterName { get; protected set; }
  }

}
