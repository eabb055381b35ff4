// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Rename.Fixes.MemberInfo): a member a
// rename changes: its old and new name. Plain: it keeps what it is given.
namespace JetBrains.ReSharper.Refactorings.Rename.Fixes
{
  public class MemberInfo
  {
    public MemberInfo(string oldName, string newName)
    {
      OldName = oldName;
      NewName = newName;
    }

    public string OldName { get; }
    public string NewName { get; }
  }
}
