// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.SafeDeleteInheritorsPageModel):
// whether a safe delete removes the derived types too. Plain: it keeps what it is given; its properties and signals
// work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class SafeDeleteInheritorsPageModel : RdRefactoringPage
  {
    public SafeDeleteInheritorsPageModel(string title, string description) : base(title, description)
    {
      DeleteInheritors = Property("deleteInheritors", default(bool));
    }

    public RdProperty<bool> DeleteInheritors { get; }
  }
}
