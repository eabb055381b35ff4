// Stand-in for the maker's threading library (JetBrains.Threading.GuardAttribute): marks a method to be called inside
// the reentrancy guard. Plain marker.
using System;

namespace JetBrains.Threading
{
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
  public sealed class GuardAttribute : Attribute
  {
    public GuardAttribute(Rgc rgc)
    {
      Rgc = rgc;
    }

    public Rgc Rgc { get; }
  }
}
