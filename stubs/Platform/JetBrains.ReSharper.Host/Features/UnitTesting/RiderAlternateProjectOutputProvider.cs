// Stand-in for the IDE back end's project outputs (the alternate project output provider): plain: the host sets the
// output file of each project built elsewhere (null while it has none yet) and fires PathsChanged.
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.ReSharper.Host.Features.UnitTesting
{
  public class RiderAlternateProjectOutputProvider : IRiderAlternateProjectOutputProvider
  {
    public Dictionary<IProject, FileSystemPath> OutputFiles { get; } = new Dictionary<IProject, FileSystemPath>();

    public ISimpleSignal PathsChanged { get; } = new SimpleSignal("RiderAlternateProjectOutputProvider.PathsChanged");

    public bool ProjectCanHaveAlternateOutput(IProject project) => OutputFiles.ContainsKey(project);

    public bool TryGetProjectOutputFilePath(IProject project, out FileSystemPath outputFilePath) =>
      OutputFiles.TryGetValue(project, out outputFilePath) && outputFilePath != null;
  }
}
