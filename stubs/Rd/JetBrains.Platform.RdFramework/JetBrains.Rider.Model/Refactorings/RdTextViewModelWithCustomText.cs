// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RdTextViewModelWithCustomText): a
// text with parts that do something when clicked. Plain: it keeps what it is given; its properties and signals work
// once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdTextViewModelWithCustomText : RdTextViewModel
  {
    public RdTextViewModelWithCustomText(string initialText, List<RdSignalWithDescriptionViewModel> customText) : base(initialText)
    {
      CustomText = customText;
    }

    public List<RdSignalWithDescriptionViewModel> CustomText { get; }
  }
}
