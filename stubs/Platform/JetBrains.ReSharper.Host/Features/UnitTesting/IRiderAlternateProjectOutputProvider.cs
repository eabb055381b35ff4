// Stand-in for the IDE back end's project outputs (JetBrains.ReSharper.Host.Features.UnitTesting
// .IRiderAlternateProjectOutputProvider): projects built by another program than the IDE (the Unity editor) have their
// output assembly elsewhere than the project says.
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.ReSharper.Host.Features.UnitTesting
{
  public interface IRiderAlternateProjectOutputProvider
  {
    /// <summary>Fired when the output paths of projects changed.</summary>
    ISimpleSignal PathsChanged { get; }

    bool ProjectCanHaveAlternateOutput(IProject project);

    bool TryGetProjectOutputFilePath(IProject project, out FileSystemPath outputFilePath);
  }
}
