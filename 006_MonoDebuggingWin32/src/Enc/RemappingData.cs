/*
 * Result of remapping an old IL offset: the new offset and whether the frame is a leaf.
 */
namespace Mono.Debugging.Win32.Enc
{
  public struct RemappingData
  {
    public int NewIlOffset { get; }
    public bool IsLeaf { get; }

    public RemappingData(int newIlOffset, bool isLeaf)
    {
      NewIlOffset = newIlOffset;
      IsLeaf = isLeaf;
    }
  }
}
