/*
 * Implements ICorDebugReferenceValue purely in managed code, with no COM object behind it (the
 * base gets IntPtr.Zero). Type, size, the null test and the address are answered from fields, each
 * returning 0 for success. Dereference reads the target from process memory anew on every call,
 * through the createTarget delegate.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32
{
  /// <summary>
  /// A pointer made by the IL interpreter from an address: reading it fills a fresh value of the pointed-to type
  /// from the debuggee's memory at that address.
  /// </summary>
  public class SyntheticCorPointerReferenceValue : ICorDebugReferenceValue
  {
    private readonly ICorDebugAppDomain myAppDomain;
    private readonly bool myIs64Bit;
    private readonly Func<ICorDebugGenericValue> myCreateTarget;
    private ulong myAddress;

    public SyntheticCorPointerReferenceValue([NotNull] ICorDebugAppDomain appDomain, long address, bool is64Bit,
      [NotNull] ICorDebugType targetType, [NotNull] Func<ICorDebugGenericValue> createTarget) : base(IntPtr.Zero)
    {
      myAppDomain = appDomain;
      // The address is kept as raw bits, so a negative long round-trips: -1 is stored as
      // 0xFFFFFFFFFFFFFFFF and cast back to -1 when memory is read.
      myAddress = (ulong) address;
      myIs64Bit = is64Bit;
      TargetType = targetType;
      myCreateTarget = createTarget;
    }

    [NotNull] public ICorDebugType TargetType { get; }

    public override int GetType(out CorElementType pType)
    {
      pType = CorElementType.ELEMENT_TYPE_PTR;
      return 0;
    }

    public override int GetSize(out uint pSize)
    {
      // The pointer width follows the flag: 8 bytes for a 64-bit debuggee, 4 otherwise.
      pSize = myIs64Bit ? 8u : 4u;
      return 0;
    }

    public override int IsNull(out bool pbNull)
    {
      pbNull = myAddress == 0;
      return 0;
    }

    public override int GetValue(out ulong pValue)
    {
      pValue = myAddress;
      return 0;
    }

    public override int SetValue(ulong value)
    {
      // Writing a new address retargets every later Dereference.
      myAddress = value;
      return 0;
    }

    public override int Dereference(out ICorDebugValue ppValue)
    {
      myAppDomain.GetProcess(out var process);
      // Each call makes a fresh target, so earlier results are not overwritten; a failed read
      // returns its HRESULT with a null value.
      var target = myCreateTarget();
      var hr = target.ReadFromMemory(process, (long) myAddress);
      ppValue = hr < 0 ? null : target;
      return hr;
    }
  }
}
