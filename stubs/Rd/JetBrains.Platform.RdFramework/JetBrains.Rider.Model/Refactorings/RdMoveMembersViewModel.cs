// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RdMoveMembersViewModel): a page
// that moves members, with links that select the dependent and the public ones. Plain: it keeps what it is given; its
// properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdMoveMembersViewModel : RdRefactoringPage
  {
    public RdMoveMembersViewModel(string title, string description, RdSignalWithDescriptionViewModel selectDependent, RdSignalWithDescriptionViewModel selectPublic) : base(title, description)
    {
      SelectDependent = selectDependent;
      SelectPublic = selectPublic;
    }

    public RdSignalWithDescriptionViewModel SelectDependent { get; }
    public RdSignalWithDescriptionViewModel SelectPublic { get; }
  }
}
