// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.MoveIntoMatchingFilesModel): the
// move-into-matching-files page. Plain: it keeps what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class MoveIntoMatchingFilesModel : RdRefactoringPage
  {
    public MoveIntoMatchingFilesModel(string title, string description) : base(title, description)
    {
    }

  }
}
