// Stand-in for the IDE platform's action bars (a tool bar of
// JetBrains.Application.UI.ActionSystem.ActionBar.IActionBarManager): plain: a WinForms tool strip that keeps the
// group it shows, the data rules it asks for on update, and the controls and labels put into it (WinForms controls are
// shown; others are kept as items).
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.ActionSystem.ActionBar
{
  public class ActionBar : IActionBar
  {
    private readonly Func<IEnumerable<IDataRule>> myDataRules;
    private readonly ToolStrip myStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };

    public ActionBar(IActionGroupDef group, Func<IEnumerable<IDataRule>> dataRules)
    {
      Group = group;
      myDataRules = dataRules;
      Control = new ActionBarControl(myStrip);
    }

    public IActionGroupDef Group { get; }
    public ActionBarControl Control { get; }

    /// <summary>What was put into the bar, in order.</summary>
    public List<object> Items { get; } = new List<object>();

    /// <summary>The data rules the last update was given.</summary>
    public List<IDataRule> LastDataRules { get; } = new List<IDataRule>();

    public void Update()
    {
      LastDataRules.Clear();
      LastDataRules.AddRange(myDataRules());
    }

    public void InjectCustom(int index, object control)
    {
      Items.Insert(index, control);
      if (control is Control winForms)
        myStrip.Items.Insert(Math.Min(index, myStrip.Items.Count), new ToolStripControlHost(winForms));
    }

    public void InjectLabel(int index, string text, Lifetime lifetime, Action onClick)
    {
      Items.Insert(index, text);
      var label = new ToolStripLabel(text);
      label.Click += (sender, args) => onClick();
      myStrip.Items.Insert(Math.Min(index, myStrip.Items.Count), label);
    }
  }
}
