/*
 * Turns the node ids selected in the snapshots list into one data rule that exposes the matching
 * artefacts. The artefacts are resolved through the id map passed to the constructor. A null or
 * empty id list produces no rule, and ids missing from the map are dropped.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Rd.Base;
using JetBrains.Common.Util.Shell.Actions;
using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.DotTrace.Ide.Rider.SnapshotsList
{
  public class SnapshotsListDataRuleProvider
  {
    private static readonly ILogger ourLogger = Logger.GetLogger<SnapshotsListDataRuleProvider>();
    private readonly IdMap<IArtefact> myIdMap;

    public SnapshotsListDataRuleProvider(IdMap<IArtefact> idMap)
    {
      myIdMap = idMap;
    }

    public IEnumerable<IDataRule> GetDataRules([CanBeNull] List<string> nodeIds)
    {
      // Because the method is an iterator, this trace and the lookups below run only when the
      // caller enumerates the result.
      ourLogger.Trace("GetDataRules nodeIds:" + nodeIds.PrintToString());
      if (nodeIds.IsNullOrEmpty())
        yield break;
      // SelectNotNull drops ids the map cannot resolve. Three ids with one unknown give a
      // two-artefact list, and if no id resolves the rule still carries an empty list.
      var artefacts = nodeIds.SelectNotNull(id =>
      {
        return !myIdMap.TryGetNode(id, out var artefact) ? null : artefact;
      });
      yield return DefaultDataRules.CreateDataRule<IReadOnlyList<IArtefact>>(DotTraceIdeDataConstants.Artefacts,
        (IReadOnlyList<IArtefact>) artefacts.AsList());
    }
  }
}
