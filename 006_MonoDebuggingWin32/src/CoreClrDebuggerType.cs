/*
 * Debugger type markers for .NET Core sessions. The base can be constructed only by subclasses,
 * and the UWP and generic variants each expose one shared Instance behind a protected constructor.
 */
using Mono.Debugging.Client;

namespace Mono.Debugging.Win32
{
    public class CoreClrDebuggerType : CorDebuggerType
    {
        protected CoreClrDebuggerType() { }
    }
    public class UWPCoreClrDebuggerType : CoreClrDebuggerType {
        protected UWPCoreClrDebuggerType() { }
        
        public static readonly UWPCoreClrDebuggerType Instance = new UWPCoreClrDebuggerType();
    }
    public class GenericCoreClrDebuggerType : CoreClrDebuggerType {
        protected GenericCoreClrDebuggerType() { }
        
        public static readonly GenericCoreClrDebuggerType Instance = new GenericCoreClrDebuggerType();
    }
}
