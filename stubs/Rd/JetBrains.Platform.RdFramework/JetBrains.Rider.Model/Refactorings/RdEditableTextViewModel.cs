// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RdEditableTextViewModel): an
// editable text with completion and the outcome of checking it. Plain: it keeps what it is given; its properties and
// signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdEditableTextViewModel : RdTextViewModel
  {
    public RdEditableTextViewModel(string initialText) : base(initialText)
    {
      Text = Property("text", initialText);
      CompletionList = Property("completionList", new RdCompletionList(new List<RdCompletionItem>()));
      ValidationResult = Property("validationResult", new RdValidationResult("", ValidationStates.Success));
    }

    public RdProperty<string> Text { get; }
    public RdProperty<RdCompletionList> CompletionList { get; }
    public RdProperty<RdValidationResult> ValidationResult { get; }
  }
}
