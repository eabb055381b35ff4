// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.AccessRights): the access of a member.
namespace JetBrains.ReSharper.Psi
{
  public enum AccessRights
  {
    NONE,
    PUBLIC,
    INTERNAL,
    PROTECTED,
    PROTECTED_OR_INTERNAL,
    PROTECTED_AND_INTERNAL,
    PRIVATE
  }
}
