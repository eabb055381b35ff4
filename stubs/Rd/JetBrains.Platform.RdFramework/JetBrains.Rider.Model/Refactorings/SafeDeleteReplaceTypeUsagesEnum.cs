// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.SafeDeleteReplaceTypeUsagesEnum):
// what a safe delete puts in place of a deleted type's usages.
namespace JetBrains.Rider.Model.Refactorings
{
  public enum SafeDeleteReplaceTypeUsagesEnum
  {
    RIPORT_ERROR,
    INHERITOR,
    BASE
  }
}
