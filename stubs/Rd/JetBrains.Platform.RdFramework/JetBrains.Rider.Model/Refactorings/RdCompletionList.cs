// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RdCompletionList): a completion
// list. Plain: it keeps what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdCompletionList : RdModelBase
  {
    public RdCompletionList(List<RdCompletionItem> items)
    {
      Items = items;
    }

    public List<RdCompletionItem> Items { get; }
  }
}
