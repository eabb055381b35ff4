/*
 * Declares an empty abstract base type with no members.
 */
namespace JetBrains.Platform.MsBuild.TaskCommon
{
  public abstract class MsBuildSession
  { 
  }
}
