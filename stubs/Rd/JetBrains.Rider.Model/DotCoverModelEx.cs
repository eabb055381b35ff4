// Stand-in for the IDE front end's protocol model of coverage (GetDotCoverModel): the coverage model of a solution,
// made and bound on first request.
namespace JetBrains.Rider.Model
{
  public static class DotCoverModelEx
  {
    public static DotCoverModel GetDotCoverModel(this Solution solution) =>
      solution.GetOrCreateExtension(nameof(DotCoverModel), (lifetime, protocol, name) => new DotCoverModel(lifetime, protocol, name));
  }
}
