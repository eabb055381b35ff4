// Stand-in for the IDE's completion picker
// (JetBrains.ReSharper.Feature.Services.UI.CompletionPicker.CompletionPickerSettings): what a completing edit box
// offers: its completion model and whether choosing an item selects all the text. Plain: it keeps them.
using System;
using JetBrains.Application.UI.Controls.GotoByName;
using JetBrains.DataFlow;

namespace JetBrains.ReSharper.Feature.Services.UI.CompletionPicker
{
  public class CompletionPickerSettings : IDisposable
  {
    public IProperty<GotoByNameModel> CompletionModel { get; } = new Property<GotoByNameModel>("CompletionModel");
    public IProperty<bool> IsSelectingAllTextOnCompletion { get; } = new Property<bool>("IsSelectingAllTextOnCompletion");

    public void Dispose()
    {
    }
  }
}
