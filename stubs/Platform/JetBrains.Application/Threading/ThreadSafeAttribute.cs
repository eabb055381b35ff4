// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.ThreadSafeAttribute): marks a member that
// may be called from any thread. Plain marker.
using System;

namespace JetBrains.Application.Threading
{
  [AttributeUsage(AttributeTargets.All)]
  public sealed class ThreadSafeAttribute : Attribute
  {
  }
}
