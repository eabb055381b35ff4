/*
 * Declares an internal class whose constructor accepts ServicesNavigationThemedIcons and ignores
 * it, referencing that type.
 */
using JetBrains.Annotations;
using JetBrains.ReSharper.Feature.Services.Resources;

namespace JetBrains.ReSharper.Features.Diagramming.Properties
{
  [UsedImplicitly]
  internal class AssemblyRef
  {
    public AssemblyRef(ServicesNavigationThemedIcons refs)
    {
    }
  }

}
