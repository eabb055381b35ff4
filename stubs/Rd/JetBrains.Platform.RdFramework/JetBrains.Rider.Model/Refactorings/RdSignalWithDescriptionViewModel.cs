// Stand-in for the IDE front end's protocol model
// (JetBrains.Rider.Model.Refactorings.RdSignalWithDescriptionViewModel): a text that does something when clicked.
// Plain: it keeps what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdSignalWithDescriptionViewModel : RdModelBase
  {
    public RdSignalWithDescriptionViewModel(string text)
    {
      Text = text;
      Click = Signal("click");
    }

    public string Text { get; }
    public RdVoidSignal Click { get; }

    public override string ToString() => Text;
  }
}
