using Armature;
using Armature.Core;
using Armature.Core.BuildActions;
using Armature.Core.BuildActions.Constructor;
using Armature.Core.BuildActions.Parameter;
using Armature.Core.UnitMatchers;
using Armature.Core.UnitMatchers.Parameters;
using Armature.Core.UnitSequenceMatcher;

namespace DORSANEX.Plugin.Assembler
{
  /// <summary>
  /// Provides standard <see cref="IFactory"/> implementation for tracing objecs instantiation. 
  /// </summary>
  /// <remarks>
  /// Supposed to be considered as a part of API for derived classes.
  /// </remarks>
  public class StandardFactory : FactoryBase
  {
    /// <remarks>
    /// Supposed to be considered as a part of API for derived classes.
    /// </remarks>
    public StandardFactory(string name, params Builder[] parentBuilders) :
      base(CreateStandardDotMemoryInjector(name, parentBuilders))
    {
    }

    /// <summary>
    /// The stages are listed Cache, Initialize, Create, and a unit that is resolved in an earlier
    /// stage skips the later ones. Parent builders are consulted for units this builder cannot
    /// build.
    /// </summary>
    private static Builder CreateStandardDotMemoryInjector(string name, Builder[] parentBuilders)
    {
      var builder = new Builder(new object[] {name, BuildStage.Cache, BuildStage.Initialize, BuildStage.Create},
        parentBuilders);

      {
        // The constructor is chosen as the inject-point constructor first, then the longest one.
        // Parameter values come from the inject point first, then by building the parameter type,
        // then from the parameter's default value. The order in each container is the order in
        // which they are tried.
        builder.Add(
          new AnyUnitSequenceMatcher(
            new LastUnitSequenceMatcher(ConstructorMatcher.Instance, Builder.DefaultTag).AddBuildAction(
                BuildStage.Create, new OrderedBuildActionContainer
                {
                  new GetInjectPointConstructorBuildAction(null),
                  GetLongestConstructorBuildAction.Instance
                }
              ),
            new LastUnitSequenceMatcher(ParameterValueMatcher.Instance, Builder.DefaultTag).AddBuildAction(
              BuildStage.Create, new OrderedBuildActionContainer
              {
                CreateParameterValueForInjectPointBuildAction.Instance,
                CreateParameterValueBuildAction.Instance,
                GetDefaultParameterValueBuildAction.Instance
              }
            )
          )
        );
      }


      return builder;
    }
  }
}
