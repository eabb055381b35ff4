// Stand-in for Armature (Armature.Core.BuildStage): the stages a builder runs in order; a unit resolved by an
// earlier stage skips the later ones.
namespace Armature.Core
{
  public sealed class BuildStage
  {
    public static readonly BuildStage Cache = new BuildStage("Cache");
    public static readonly BuildStage Initialize = new BuildStage("Initialize");
    public static readonly BuildStage Create = new BuildStage("Create");

    private readonly string myName;

    private BuildStage(string name)
    {
      myName = name;
    }

    public override string ToString() => myName;
  }
}
