// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): the enumerations of the
// CLR debugging API (cordebug.idl, corhdr.h) that the debugger calls with.
using System;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public enum CorElementType
  {
    ELEMENT_TYPE_END = 0x0, ELEMENT_TYPE_VOID = 0x1, ELEMENT_TYPE_BOOLEAN = 0x2, ELEMENT_TYPE_CHAR = 0x3,
    ELEMENT_TYPE_I1 = 0x4, ELEMENT_TYPE_U1 = 0x5, ELEMENT_TYPE_I2 = 0x6, ELEMENT_TYPE_U2 = 0x7,
    ELEMENT_TYPE_I4 = 0x8, ELEMENT_TYPE_U4 = 0x9, ELEMENT_TYPE_I8 = 0xa, ELEMENT_TYPE_U8 = 0xb,
    ELEMENT_TYPE_R4 = 0xc, ELEMENT_TYPE_R8 = 0xd, ELEMENT_TYPE_STRING = 0xe, ELEMENT_TYPE_PTR = 0xf,
    ELEMENT_TYPE_BYREF = 0x10, ELEMENT_TYPE_VALUETYPE = 0x11, ELEMENT_TYPE_CLASS = 0x12, ELEMENT_TYPE_VAR = 0x13,
    ELEMENT_TYPE_ARRAY = 0x14, ELEMENT_TYPE_GENERICINST = 0x15, ELEMENT_TYPE_TYPEDBYREF = 0x16,
    ELEMENT_TYPE_I = 0x18, ELEMENT_TYPE_U = 0x19, ELEMENT_TYPE_FNPTR = 0x1b, ELEMENT_TYPE_OBJECT = 0x1c,
    ELEMENT_TYPE_SZARRAY = 0x1d, ELEMENT_TYPE_MVAR = 0x1e, ELEMENT_TYPE_CMOD_REQD = 0x1f, ELEMENT_TYPE_CMOD_OPT = 0x20,
    ELEMENT_TYPE_INTERNAL = 0x21, ELEMENT_TYPE_MAX = 0x22, ELEMENT_TYPE_MODIFIER = 0x40, ELEMENT_TYPE_SENTINEL = 0x41,
    ELEMENT_TYPE_PINNED = 0x45
  }

  public enum CorDebugStepReason
  {
    /// <summary>
    /// This stub defines only the first three step reasons, while cordebug.idl's CorDebugStepReason
    /// also has the exception filter, exception handler, intercept and exit reasons.
    /// </summary>
    STEP_NORMAL, STEP_RETURN, STEP_CALL
  }

  [Flags]
  public enum CorDebugMappingResult
  {
    /// <summary>
    /// This stub has no MAPPING_PROLOG (0x1) or MAPPING_EPILOG (0x2), both of which cordebug.idl
    /// defines.
    /// </summary>
    MAPPING_NO_INFO = 0x4, MAPPING_UNMAPPED_ADDRESS = 0x8, MAPPING_EXACT = 0x10, MAPPING_APPROXIMATE = 0x20
  }

  public enum CorDebugExceptionCallbackType
  {
    DEBUG_EXCEPTION_FIRST_CHANCE = 1, DEBUG_EXCEPTION_USER_FIRST_CHANCE = 2, DEBUG_EXCEPTION_CATCH_HANDLER_FOUND = 3,
    DEBUG_EXCEPTION_UNHANDLED = 4
  }

  public enum CorDebugInternalFrameType
  {
    STUBFRAME_NONE, STUBFRAME_M2U, STUBFRAME_U2M, STUBFRAME_APPDOMAIN_TRANSITION, STUBFRAME_LIGHTWEIGHT_FUNCTION,
    STUBFRAME_FUNC_EVAL
  }

  [Flags]
  public enum CorDebugJITCompilerFlags
  {
    CORDEBUG_JIT_DISABLE_OPTIMIZATION = 0x3, CORDEBUG_JIT_ENABLE_ENC = 0x7
  }

  [Flags]
  public enum CorDebugUnmappedStop
  {
    STOP_NONE = 0x0
  }

  public enum CorDebugThreadState
  {
    THREAD_RUN, THREAD_SUSPEND
  }

  [Flags]
  public enum CorDebugUserState
  {
    USER_THREADPOOL = 0x100
  }

  public enum CorDebugHandleType
  {
    HANDLE_STRONG = 1, HANDLE_WEAK_TRACK_RESURRECTION = 2
  }

  [Flags]
  public enum CLR_DEBUGGING_PROCESS_FLAGS
  {
  }
}
