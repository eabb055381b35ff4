// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RdTextViewModel): a text shown on
// a page. Plain: it keeps what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdTextViewModel : RdModelBase
  {
    public RdTextViewModel(string initialText)
    {
      InitialText = initialText;
    }

    public string InitialText { get; }
  }
}
