// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): the structures of the
// CLR debugging API (cordebug.idl, cordebug.h) that the debugger passes and reads.
using System.Runtime.InteropServices;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  [StructLayout(LayoutKind.Sequential)]
  public struct COR_DEBUG_STEP_RANGE
  {
    public uint startOffset;
    public uint endOffset;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct COR_TYPEID
  {
    public ulong token1;
    public ulong token2;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct COR_TYPE_LAYOUT
  {
    public COR_TYPEID parentID;
    public uint objectSize;
    public uint numFields;
    public CorElementType type;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct COR_ARRAY_LAYOUT
  {
    public COR_TYPEID componentID;
    public CorElementType componentType;
    public uint firstElementOffset;
    public uint elementSize;
    public uint countOffset;
    public uint rankSize;
    public uint numRanks;
    public uint rankOffset;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct COR_FIELD
  {
    public uint token;
    public uint offset;
    public COR_TYPEID id;
    public CorElementType fieldType;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct COR_HEAPOBJECT
  {
    public ulong address;
    public ulong size;
    public COR_TYPEID type;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct COR_HEAPINFO
  {
    public int areGCStructuresValid;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct CLR_DEBUGGING_VERSION
  {
    public ushort StructVersion;
    public ushort Major;
    public ushort Minor;
    public ushort Build;
    public ushort Revision;
  }
}
