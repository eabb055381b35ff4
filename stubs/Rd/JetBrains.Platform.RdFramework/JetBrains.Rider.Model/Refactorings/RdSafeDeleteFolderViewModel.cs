// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RdSafeDeleteFolderViewModel): a
// refactoring's page, shown by the view registered for it. Plain: it keeps what it is given; its properties and signals
// work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdSafeDeleteFolderViewModel : RdRefactoringPage
  {
    public RdSafeDeleteFolderViewModel(string title, string description) : base(title, description)
    {
    }

  }
}
