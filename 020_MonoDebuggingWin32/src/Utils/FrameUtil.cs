using System;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Win32.Utils
{
  public static class FrameUtil
  {
    private static readonly ILogger ourLogger = Logger.GetLogger(typeof(FrameUtil));
    
    /// <summary>
    /// Any failure while asking the runtime is logged and treated as a non-user frame, so that a
    /// bad frame does not stop a stack walk.
    /// </summary>
    [ContractAnnotation("frame:null => false")]
    public static bool IsUserCodeFrame(this ICorDebugFrame frame)
    {
      try
      {
        return frame.IsJustMyCodeFrame();
      }
      catch (Exception e)
      {
        ourLogger.Warn(e.Message);
        return false;
      }
    }

    [ContractAnnotation("frame:null => false")]
    public static bool HasUserCodeFrameHigher([CanBeNull] this ICorDebugFrame frame)
    {
      // Walks toward the callee, starting with the given frame itself.
      for (ICorDebugFrame curFrame = frame; curFrame != null; curFrame = curFrame.GetCalleeSafe())
      {
        if (curFrame.IsUserCodeFrame())
        {
          return true;
        }
      }

      return false;
    }
    
    [ContractAnnotation("frame:null => null")]
    public static ICorDebugFrame GetTopFrame(this ICorDebugFrame frame)
    {
      // frame always holds the last non-null frame, so the innermost callee is returned.
      for (ICorDebugFrame curFrame = frame; curFrame != null; frame = curFrame)
      {
        curFrame = curFrame.GetCalleeSafe();
        if (curFrame == null)
        {
          return frame;
        }
      }
      return null;
    }
  }
}
