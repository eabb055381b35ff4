using System;
using System.Diagnostics;
using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Metadata.Reader.API;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;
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

    /// <summary>
    /// The sequence point of the frame's IP. A frame below the top one stands after its call, so the point of the
    /// instruction before the IP is taken. With skipHidden the nearest visible point before it is taken instead of a
    /// hidden one. Null for a frame that is not IL or has no symbols.
    /// </summary>
    [CanBeNull]
    public static IManagedSequencePoint GetSequencePoint([NotNull] this ICorDebugFrame frame, bool isActiveFrame, [NotNull] CorDebuggerSession session,
      bool canGetDebugInfoFromHost = false, bool skipHidden = false, bool forceGetExternalReader = false)
    {
      var ilFrame = frame.QI<ICorDebugILFrame>();
      if (ilFrame == null) return null;
      var function = frame.GetFunction();
      var reader = session.GetReaderForModule(function.GetModule(), canGetDebugInfoFromHost, forceGetExternalReader);
      var method = reader?.GetMethod(function.GetToken());
      if (method == null) return null;
      var (offset, mappingResult) = ilFrame.GetIPAndMappingResult();
      if ((mappingResult & (CorDebugMappingResult.MAPPING_NO_INFO | CorDebugMappingResult.MAPPING_UNMAPPED_ADDRESS)) != 0) return null;
      if (!isActiveFrame && offset > 0) offset--;
      return method.GetSequencePoint(offset, skipHidden);
    }

    /// <summary>User code unless the frame is external code or hidden from the debugger.</summary>
    public static StackFrameOrigin GetFrameOrigin([NotNull] ICorDebugFrame frame, [NotNull] IManagedSequencePoint sequencePoint, bool isHidden,
      [NotNull] CorExternalCodeInfoProvider externalCodeInfoProvider)
    {
      if (isHidden || sequencePoint.IsHidden) return StackFrameOrigin.External;
      return externalCodeInfoProvider.GetFrameInfo(frame) == ExternalCodeInfo.ExternalCode ? StackFrameOrigin.External : StackFrameOrigin.UserCode;
    }

    public static bool IsDebuggerHidden([NotNull] IMetadataMethod method, [NotNull] CorDebuggerSession session) =>
      MetadataUtil.HasAttributeOfTypes(method, typeof(DebuggerHiddenAttribute));
  }
}
