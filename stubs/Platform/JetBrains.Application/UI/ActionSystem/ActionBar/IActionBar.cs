// Stand-in for the IDE platform's action bars (JetBrains.Application.UI.ActionSystem.ActionBar.IActionBar): a tool bar
// of an action group, into which a view can put controls of its own (such as a combo box with its label).
using System;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.ActionSystem.ActionBar
{
  public interface IActionBar
  {
    ActionBarControl Control { get; }

    /// <summary>Updates the presentation of the bar's actions.</summary>
    void Update();

    void InjectCustom(int index, object control);

    /// <summary>A label at the index; clicking it runs the action.</summary>
    void InjectLabel(int index, string text, Lifetime lifetime, Action onClick);
  }
}
