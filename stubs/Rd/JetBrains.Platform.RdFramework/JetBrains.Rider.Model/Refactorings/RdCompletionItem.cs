// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RdCompletionItem): an item of a
// completion list. Plain: it keeps what it is given; its properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdCompletionItem : RdModelBase
  {
    public RdCompletionItem(string label, string translatedText, JetBrains.Rider.Model.Icon icon)
    {
      Label = label;
      TranslatedText = translatedText;
      Icon = icon;
    }

    public string Label { get; }
    public string TranslatedText { get; }
    public JetBrains.Rider.Model.Icon Icon { get; }
  }
}
