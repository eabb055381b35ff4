using Armature;
using Armature.Core;

namespace DORSANEX.Plugin.Assembler
{
  /// <summary>
  /// Provides standard <see cref="IFactory"/> implementation for tracing objecs instantiation. 
  /// </summary>
  /// <typeparam name="T">Self-reference</typeparam>
  /// <remarks>
  /// Supposed to be considered as a part of API for derived classes.
  /// </remarks>
  public class StandardFactory<T> : StandardFactory
    where T: StandardFactory<T> // To avoid inheritance from derived-from-derived instances
  {
    /// <remarks>
    /// Supposed to be considered as a part of API for derived classes.
    /// </remarks>
    public StandardFactory(params Builder[] parentBuilder) : base(typeof(T).Name, parentBuilder)
    {
      // Trick: naming all the "top-builders" by their type name is an useful tracing technique, so we use it here
      Builder.Treat<T>().AsInstance((T)this);
    }
  }
}
