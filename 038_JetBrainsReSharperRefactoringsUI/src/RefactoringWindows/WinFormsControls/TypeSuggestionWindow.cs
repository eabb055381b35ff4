/*
 * WinForms window that hosts the type suggestions for one UnresolvedTypeFactory. It builds a panel
 * that fills the window and places a TypeSuggestionsList inside it. It then subscribes to the
 * list's Changed event. The shell's IUIApplication goes to the base class and, as Environment, on
 * to the list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Controls;
using JetBrains.ReSharper.Refactorings.ChangeSignature.Impl;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  internal class TypeSuggestionWindow : SafeUserControl
  {
    public TypeSuggestionWindow(UnresolvedTypeFactory unresolvedTypeFactory) : base(Shell.Instance.GetComponent<Application.UI.Components.IUIApplication>())
    {
      InitializeComponent();

      // InitializeComponent must run first, since it creates mySuggestionsPanel, which receives
      // the list here.
      myTypeSuggestionsList = new TypeSuggestionsList(unresolvedTypeFactory, Environment) { Dock = DockStyle.Fill };
      mySuggestionsPanel.Controls.Add(myTypeSuggestionsList);
      myTypeSuggestionsList.Changed += RunValidator;

      // Setting MinimumSize and Size together replaces the 336x280 set by InitializeComponent. The
      // window starts at 672x484 and cannot be shrunk below that.
      MinimumSize = Size = new Size(672, 484);

      RunValidator();
    }

    private void RunValidator()
    {
    }

    protected override void Dispose(bool disposing)
    {
      // components is only declared here, so the null check keeps Dispose from touching an unset
      // container.
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      mySuggestionsPanel = new Panel();
      SuspendLayout();
      mySuggestionsPanel.Dock = DockStyle.Fill;
      mySuggestionsPanel.Location = new Point(0, 0);
      mySuggestionsPanel.Name = "mySuggestionsPanel";
      mySuggestionsPanel.Size = new Size(336, 280);
      mySuggestionsPanel.TabIndex = 0;
      Controls.Add(mySuggestionsPanel);
      Name = "TypeSuggestionWindow";
      Size = new Size(336, 280);
      ResumeLayout(false);
    }

    private readonly Container components;
    private Panel mySuggestionsPanel;
    private readonly TypeSuggestionsList myTypeSuggestionsList;
  }
}
