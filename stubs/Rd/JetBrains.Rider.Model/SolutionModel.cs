// Stand-in for the root of the IDE front end's protocol model (JetBrains.Rider.Model.SolutionModel, Solution): the
// solution open in the front end, which the parts' models extend. Plain: one solution per protocol end; an
// extension is made and bound on first request, under a name both ends derive alike; one that the protocol does not
// carry is made once, by its type.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;
using JetBrains.Rd;

namespace JetBrains.Rider.Model
{
  public class SolutionModel
  {
    private readonly Solution mySolution;

    public SolutionModel(Lifetime lifetime, IProtocol protocol)
    {
      mySolution = new Solution(lifetime, protocol);
    }

    public Solution GetCurrentSolution() => mySolution;
  }

  public class Solution
  {
    private readonly Lifetime myLifetime;
    private readonly IProtocol myProtocol;
    private readonly Dictionary<string, object> myExtensions = new Dictionary<string, object>();

    public Solution(Lifetime lifetime, IProtocol protocol)
    {
      myLifetime = lifetime;
      myProtocol = protocol;
    }

    public T GetOrCreateExtension<T>(string name, Func<Lifetime, IProtocol, string, T> create)
    {
      lock (myExtensions)
      {
        if (!myExtensions.TryGetValue(name, out var extension))
          myExtensions.Add(name, extension = create(myLifetime, myProtocol, "Solution." + name));
        return (T) extension;
      }
    }

    /// <summary>An extension the protocol does not carry (a model of working properties, signals and calls), made once.</summary>
    public T GetOrCreateExtension<T>(Func<T> create) where T : class
    {
      lock (myExtensions)
      {
        if (!myExtensions.TryGetValue(typeof(T).FullName, out var extension))
          myExtensions.Add(typeof(T).FullName, extension = create());
        return (T) extension;
      }
    }
  }
}
