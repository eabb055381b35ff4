// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Solution): the solution's part of the model,
// which the features' models extend. Working: each extension is made once, on first use.
using System;
using System.Collections.Generic;

namespace JetBrains.Rider.Model
{
  public class Solution
  {
    private readonly Dictionary<Type, object> myExtensions = new Dictionary<Type, object>();

    public T GetOrCreateExtension<T>(Func<T> create) where T : class
    {
      lock (myExtensions)
      {
        if (!myExtensions.TryGetValue(typeof(T), out var extension))
          myExtensions[typeof(T)] = extension = create();
        return (T) extension;
      }
    }
  }
}
