// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.ExtractMethodParameterModel): a
// parameter of an extracted method: its name, its place, whether it is included; moving it up or down is a signal to
// the model. Plain: it keeps what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class ExtractMethodParameterModel : RdModelBase
  {
    public ExtractMethodParameterModel(int index, string name)
    {
      Name = name;
      Index = Property("index", index);
      Include = Property("include", true);
      MoveUp = Signal("moveUp");
      MoveDown = Signal("moveDown");
    }

    public string Name { get; }
    public RdProperty<int> Index { get; }
    public RdProperty<bool> Include { get; }
    public RdVoidSignal MoveUp { get; }
    public RdVoidSignal MoveDown { get; }
  }
}
