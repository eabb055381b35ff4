/*
 * Translates debug-data availability and external-code classification into the stack frame origin
 * that the frame predicates test; values outside the handled cases throw
 * ArgumentOutOfRangeException.
 */
using System;
using JetBrains.Metadata.Debug;
using JetBrains.Util;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;

namespace Mono.Debugging.Utils
{
    public static class StackFrameOriginUtil
    {
        public static StackFrameOrigin ToFrameOrigin(this DebugDataOrigin debugDataOrigin)
        {
            switch (debugDataOrigin)
            {
                case DebugDataOrigin.AVAILABLE_EXACT:
                    return StackFrameOrigin.UserCode;
                case DebugDataOrigin.AVAILABLE_WRONG_SOURCE_TIMESTAMP:
                    return StackFrameOrigin.External;
                case DebugDataOrigin.AVAILABLE_WRONG_BUILD:
                    return StackFrameOrigin.Decompiled;
                default:
                    throw new ArgumentOutOfRangeException(nameof(debugDataOrigin), debugDataOrigin, null);
            }
        }
        
        public static StackFrameOrigin ToFrameOrigin(this Client.ExternalCodeInfo info)
        {
            switch (info)
            {
                case ExternalCodeInfo.UserCode:
                // An uncertain classification is treated as user code rather than external.
                case ExternalCodeInfo.Unsure:
                    return StackFrameOrigin.UserCode;
                case ExternalCodeInfo.ExternalCode:
                    return StackFrameOrigin.External;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
