// Stand-in for the IDE's completion picker
// (JetBrains.ReSharper.Feature.Services.UI.CompletionPicker.CompletionPickerSettings, TranslateArgs): what a completing
// edit box offers: its completion model (a go-to model or a go-to controller), whether choosing an item selects all the
// text, and the signal that turns a chosen item into text. Plain: it keeps them.
using System;
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.ReSharper.Feature.Services.UI.CompletionPicker
{
  public class CompletionPickerSettings : IDisposable
  {
    public CompletionPickerSettings() : this(Lifetime.Eternal)
    {
    }

    public CompletionPickerSettings(Lifetime lifetime)
    {
      CompletionModel = new Property<object>(lifetime, "CompletionModel");
      TranslateCompletionItem = new Signal<TranslateArgs>(lifetime, "TranslateCompletionItem");
    }

    public IProperty<object> CompletionModel { get; }
    public IProperty<bool> IsSelectingAllTextOnCompletion { get; } = new Property<bool>("IsSelectingAllTextOnCompletion");
    public ISignal<TranslateArgs> TranslateCompletionItem { get; }

    public void Dispose()
    {
    }
  }

  /// <summary>An item the picker turns into text: <see cref="In"/> is the chosen item, <see cref="Out"/> the text.</summary>
  public class TranslateArgs
  {
    public TranslateArgs(KeyValuePair<object, object> @in)
    {
      In = @in;
    }

    public KeyValuePair<object, object> In { get; }
    public string Out { get; set; }
  }
}
