// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RenameOverloadsPage): whether a
// rename renames the overloads too. Plain: it keeps what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RenameOverloadsPage : RdRefactoringPage
  {
    public RenameOverloadsPage(string title, string description) : base(title, description)
    {
      RenameOverloads = Property("renameOverloads", true);
    }

    public RdProperty<bool> RenameOverloads { get; }
  }
}
