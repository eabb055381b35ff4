// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RdValidationResult): the outcome
// of checking an input. Plain: it keeps what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdValidationResult : RdModelBase
  {
    public RdValidationResult(string resultMessage, ValidationStates state)
    {
      ResultMessage = resultMessage;
      State = state;
    }

    public string ResultMessage { get; }
    public ValidationStates State { get; }
  }
}
