/*
 * Provides an IModuleResolveContextCookie whose disposal and breakpoint registration both do
 * nothing.
 */
using Debugger.Common.ManagedSymbols;

namespace Mono.Debugging.Client.Breakpoints
{
	public class DummyModuleResolveContextCookie : IModuleResolveContextCookie
	{
		public void Dispose ()
		{
		}

		public void AddUnresolvedBreakpoint (Breakpoint breakpoint, IManagedSymbolDocument document)
		{
		}
	}
}
