// Stand-in for the symbol-locator interface of the dump reader (Microsoft.Diagnostics.Runtime.Utilities.ISymbolLocator):
// the served ClrMD 1.1 has only the SymbolLocator class; a dump start info carries the locator it is given.
namespace Microsoft.Diagnostics.Runtime.Utilities
{
  public interface ISymbolLocator
  {
  }
}
