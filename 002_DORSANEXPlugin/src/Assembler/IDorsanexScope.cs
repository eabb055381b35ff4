/*
 * Hands out the scope for a given build configuration; callers must use the returned scope.
 */
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Assembler
{
  public interface IDorsanexScope
  {
    [MustUseReturnValue]
    IBuildConfigurationScope GetBuildConfigurationScope(BuildConfigurationInfo buildConfigurationInfo);
  }
}
