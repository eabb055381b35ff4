// Stand-in for the maker's older protocol library (namespace JetBrains.Platform.RdFramework.Impl): files written
// against the newer library (JetBrains.Rd, stubs/Rd) still import this namespace without calling anything from
// it; it is kept here, empty, so that they compile without the older library (whose types would clash with the
// newer ones of the same names).
namespace JetBrains.Platform.RdFramework.Impl
{
  internal static class NamespaceMarker
  {
  }
}
