// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.SafeDeleteOverridableMemberEnum):
// what a safe delete of an overridable member removes.
namespace JetBrains.Rider.Model.Refactorings
{
  public enum SafeDeleteOverridableMemberEnum
  {
    WHOLE_HEIRARCHY,
    ALL,
    SINGLE
  }
}
