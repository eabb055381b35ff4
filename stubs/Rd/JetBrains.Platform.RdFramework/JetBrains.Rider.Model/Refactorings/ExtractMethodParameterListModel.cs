// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.ExtractMethodParameterListModel):
// the parameters of an extracted method. Plain: it keeps what it is given; its properties and signals work once it is
// bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class ExtractMethodParameterListModel : RdModelBase
  {
    public ExtractMethodParameterListModel(List<ExtractMethodParameterModel> elements)
    {
      Elements = elements;
    }

    public List<ExtractMethodParameterModel> Elements { get; }
  }
}
