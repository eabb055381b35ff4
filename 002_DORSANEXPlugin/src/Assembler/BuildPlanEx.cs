/*
 * Binds type T in a build plan collection to the object fetched from the component container. The
 * fetch happens once, when this is called, so every later build of T returns that same object.
 */
using Armature;
using Armature.Core;
using JetBrains.Application.Components;

namespace DORSANEX.Plugin.Assembler
{
  public static class BuildPlanEx
  {
    public static void InjectFromContainer<T>(this BuildPlansCollection builder, IComponentContainer solutionComponentContainer)
    {
      builder.Treat<T>().AsInstance(
        solutionComponentContainer.GetComponent<T>());
    }
  }
}
