// Stand-in for the IDE platform (namespace JetBrains.ReSharper.Daemon.Impl.FixingRequestCache): files import this
// namespace but call none of its members, so it holds no stand-in type.
namespace JetBrains.ReSharper.Daemon.Impl.FixingRequestCache
{
  internal static class NamespaceMarker
  {
  }
}
