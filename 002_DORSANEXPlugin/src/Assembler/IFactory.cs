/*
 * Resolves an object of the requested type, optionally keyed by a token and given extra build
 * plans; the result may be null.
 */
using System;
using Armature.Core;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Assembler
{
  public interface IFactory
  {
    [CanBeNull, MustUseReturnValue]
    object Resolve([CanBeNull] object token, [NotNull] Type type, [CanBeNull] BuildPlansCollection extraBuildPlans);
  }
}
