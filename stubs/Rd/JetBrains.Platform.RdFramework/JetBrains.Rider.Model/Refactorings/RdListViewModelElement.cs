// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RdListViewModelElement): an
// element of a checked list, included or not; navigating to it is a signal. Plain: it keeps what it is given; its
// properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdListViewModelElement : RdModelBase
  {
    public RdListViewModelElement(string text, List<RdListViewModelElement> children)
    {
      Text = text;
      Included = Property("included", default(bool));
      Navigate = Signal("navigate");
      Children = children;
    }

    public string Text { get; }
    public RdProperty<bool> Included { get; }
    public RdVoidSignal Navigate { get; }
    public List<RdListViewModelElement> Children { get; }

    public override string ToString() => Text;
  }
}
