// Stand-in for the IDE front end's UI model (JetBrains.Rider.Model.UIAutomation.BeRadioGroup): one choice among
// options, bound to a back-end property. Plain: selecting an option sets the property to its value.
using System;
using System.Collections.Generic;

namespace JetBrains.Rider.Model.UIAutomation
{
  public class BeRadioGroup : BeControl
  {
    private readonly Func<int> mySelectedIndex;
    private readonly Action<int> mySelect;

    public BeRadioGroup(string description, IReadOnlyList<string> options, Func<int> selectedIndex, Action<int> select)
    {
      Description = description;
      Options = options;
      mySelectedIndex = selectedIndex;
      mySelect = select;
    }

    public string Description { get; }
    public IReadOnlyList<string> Options { get; }
    public int SelectedIndex => mySelectedIndex();

    public void Select(int index) => mySelect(index);
  }
}
