/*
 * Maps keys to actions that run against a service fetched from the provider at the moment the key
 * is handled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Keyboard
{
  public class JetKeyboardService : IDesignerKeyboardService
  {
    [NotNull] private readonly IServiceProvider myProvider;
    [NotNull] private readonly Dictionary<Keys, Action> myKeyboardHandlers =new Dictionary<Keys, Action>();

    public JetKeyboardService([NotNull] IServiceProvider serviceProvider)
    {
      myProvider = serviceProvider;
    }

    public void AddBinding<T>(Keys keyCode, [NotNull] Action<T> action) where T : class
    {
      Action callback = () =>
      {
        // The service is resolved on each key press, not when the binding is added, so it may be
        // registered after the binding.
        var service = myProvider.GetService<T>();
        action(service);
      };

      // Indexer assignment means a second binding for the same key replaces the first.
      myKeyboardHandlers[keyCode] = callback;
    }
    
    public void HandleKey(Keys keyCode)
    {
      // Keys without a binding are ignored.
      if (myKeyboardHandlers.TryGetValue(keyCode, out var action))
      {
        action();
      }
    }
  }
}
