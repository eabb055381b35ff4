/*
 * Wraps an Armature Builder as an IFactory. Construction registers the factory itself as the
 * IFactory instance in its own builder. Resolve builds a unit for a type and token, and turns an
 * empty build result into a NotResolvedException tagged with the requested type.
 */
using System;
using Armature;
using Armature.Core;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Assembler
{
  public class FactoryBase : IFactory
  {
    public static readonly ILogger myLogger = Logger.GetLogger<FactoryBase>();
    public readonly Builder Builder;

    protected FactoryBase([NotNull] Builder builder)
    {
      Builder = builder ?? throw new ArgumentNullException(nameof(builder));
      Builder.Treat<IFactory>().AsInstance(this);
    }

    public object Resolve(object token, Type type, BuildPlansCollection extraBuildPlans)
    {
      if (type == null)
        throw new ArgumentNullException(nameof(type));

      // extraBuildPlans are passed along with this single request; a result without a value means
      // no build plan could produce the type.
      var result = Builder.BuildUnit(new UnitInfo(type, token), extraBuildPlans);
      if (!result.HasValue)
        throw new NotResolvedException().AddDataUnsafe("Type", type);

      return result.Value;
    }
  }

  [Serializable]
  public class NotResolvedException : Exception
  {
    public NotResolvedException()
    {
    }
  }
}
