/*
 * Debugger type marker for .NET Framework sessions, with a private constructor and a single shared
 * Instance.
 */
using Mono.Debugging.Client;

namespace Mono.Debugging.Win32
{
    public class DesktopClrDebuggerType : CorDebuggerType
    {
        private DesktopClrDebuggerType() { }
        public static readonly DesktopClrDebuggerType Instance = new DesktopClrDebuggerType();
    }
}
