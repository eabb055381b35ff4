// Stand-in for the maker's protocol library: a namespace that generated models import but whose members they
// don't call (their files compile with the using).
#if !RD_OLD_NAMES
namespace JetBrains.Rd.Calc
{
  internal static class NamespaceMarker
  {
  }
}
#endif
