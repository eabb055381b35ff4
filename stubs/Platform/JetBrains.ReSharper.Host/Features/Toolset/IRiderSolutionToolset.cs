// Stand-in for the IDE back end's toolset (JetBrains.ReSharper.Host.Features.Toolset.IRiderSolutionToolset): the
// runtimes the solution is built and run with. Plain: RiderSolutionToolset holds the Mono runtime it is given.
using JetBrains.Util;

namespace JetBrains.ReSharper.Host.Features.Toolset
{
  public class MonoRuntime
  {
    public MonoRuntime(FileSystemPath exePath)
    {
      ExePath = exePath;
    }

    public FileSystemPath ExePath { get; }
  }

  public interface IRiderSolutionToolset
  {
    /// <summary>Null when the solution has no Mono runtime.</summary>
    MonoRuntime GetMonoRuntime();
  }

  public class RiderSolutionToolset : IRiderSolutionToolset
  {
    private readonly MonoRuntime myMonoRuntime;

    public RiderSolutionToolset(MonoRuntime monoRuntime)
    {
      myMonoRuntime = monoRuntime;
    }

    public MonoRuntime GetMonoRuntime() => myMonoRuntime;
  }
}
