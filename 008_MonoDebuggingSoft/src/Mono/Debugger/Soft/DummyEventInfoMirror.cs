namespace Mono.Debugger.Soft.Mono.Debugger.Soft
{
  /// <summary>
  /// Event of a mirrored type. The wire client has no event mirrors, so the metadata tools never list one; this
  /// type only gives the event member kind a name.
  /// </summary>
  public class DummyEventInfoMirror
  {
    public DummyEventInfoMirror(string name, bool isStatic)
    {
      Name = name;
      IsStatic = isStatic;
    }

    public string Name { get; }
    public bool IsStatic { get; }
  }
}
