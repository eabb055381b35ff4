// Stand-in for the IDE's parameter info (JetBrains.ReSharper.Feature.Services.ParameterInfo: a lookup item as a
// provider of signatures). Plain: the item itself when it is one.
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;

namespace JetBrains.ReSharper.Feature.Services.ParameterInfo
{
  public static class ParameterInfoCandidatesProviderEx
  {
    public static IParameterInfoCandidatesProvider AsParameterInfoCandidatesProvider(this ILookupItem item) =>
      item as IParameterInfoCandidatesProvider;
  }
}
