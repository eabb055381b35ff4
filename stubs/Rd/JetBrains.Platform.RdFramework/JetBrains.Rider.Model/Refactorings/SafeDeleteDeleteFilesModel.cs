// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.SafeDeleteDeleteFilesModel):
// whether a safe delete removes the files it empties. Plain: it keeps what it is given; its properties and signals work
// once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class SafeDeleteDeleteFilesModel : RdRefactoringPage
  {
    public SafeDeleteDeleteFilesModel(string title, string description) : base(title, description)
    {
      DeleteFiles = Property("deleteFiles", true);
    }

    public RdProperty<bool> DeleteFiles { get; }
  }
}
