// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RdSelectionCollection): a checked
// list: its elements and whether they are checked (rather than selected). Plain: it keeps what it is given; its
// properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdSelectionCollection : RdModelBase
  {
    public RdSelectionCollection(List<RdListViewModelElement> modelElements, bool isChecked)
    {
      ModelElements = modelElements;
      IsChecked = isChecked;
    }

    public List<RdListViewModelElement> ModelElements { get; }
    public bool IsChecked { get; }

    public bool HasChildren => ModelElements.Exists(element => element.Children != null && element.Children.Count > 0);
  }
}
