// Stand-in for the IDE platform's change manager (JetBrains.Application.changes.ChangeEventArgs).

namespace JetBrains.Application.changes
{
  public class ChangeEventArgs
  {
    public ChangeEventArgs(ChangeMap changeMap)
    {
      ChangeMap = changeMap;
    }

    public ChangeMap ChangeMap { get; }
  }
}
