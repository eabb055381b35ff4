// Stand-in for the maker's older protocol library: the namespaces that its users import but whose members they
// don't call (their files compile with these usings), and the older way to fire a source.
using JetBrains.Collections.Viewable;

namespace JetBrains.Platform.RdFramework.Util
{
  public static class SourceEx
  {
    /// <summary>In the older library a source could be fired; every source given to its users is a signal.</summary>
    public static void Fire<T>(this ISource<T> source, T value) => ((ISignal<T>) source).Fire(value);
  }
}

namespace JetBrains.Platform.RdFramework.Text
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Platform.RdFramework.Values
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Platform.RdFramework.Util.NetStandard
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Platform.RdFramework.Util.NetFramework
{
  internal static class NamespaceMarker
  {
  }
}
