using System.Collections.Generic;
using JetBrains.Application.DataContext;
using JetBrains.Profiler.ProfilingSessions.Sessions;

namespace JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions
{
  /// <summary>The keys under which the profiler's lists put their selection into the data context.</summary>
  public static class DotTraceIdeDataConstants
  {
    /// <summary>The selected snapshots.</summary>
    public static readonly DataConstant<IReadOnlyList<IArtefact>> Artefacts = new DataConstant<IReadOnlyList<IArtefact>>("DotTrace.Artefacts");

    /// <summary>Whether the context has snapshots selected.</summary>
    public static bool HasArtifacts(this IDataContext context) => context.GetData(Artefacts)?.Count > 0;
  }
}
