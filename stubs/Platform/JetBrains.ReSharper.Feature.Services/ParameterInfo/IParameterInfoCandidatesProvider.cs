// Stand-in for the IDE's parameter info
// (JetBrains.ReSharper.Feature.Services.ParameterInfo.IParameterInfoCandidatesProvider): a lookup item that offers
// signatures to show as parameter info.
namespace JetBrains.ReSharper.Feature.Services.ParameterInfo
{
  public interface IParameterInfoCandidatesProvider
  {
    bool HasCandidates { get; }
  }
}
