/*
 * Indexes archived issues by the methods on their stack traces. The index nests module name, MVID,
 * type-and-method name and IL hash, and each issue's IssueLocation links back to the method
 * instances that hold it. When a module reloads, Outdate compares every archived method with the
 * new module's hashes for the same name. It removes and announces issues on methods whose hash has
 * vanished, merges surviving methods into the instance for the new MVID, and drops the older
 * instances. CalculateIlHashes fills method hashes from a per-instance cache keyed by token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Metadata;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.DataFlow;
using JetBrains.Metadata.Access;
using StackFrame = DORSANEX.Plugin.Model.StackFrame;

namespace DORSANEX.Plugin.Implementation.ActualIssuesService
{
  public class IssuesArchive : IIssuesArchive, IOutdater
  {
    /// <summary>
    /// Collects every version of a module seen under one file name, with one ModuleInstance per
    /// MVID.
    /// </summary>
    private class ModuleGroup
    {
      public string Name { get; }

      public readonly SortedList<Guid, ModuleInstance> ModulesByMVID =
        new SortedList<Guid, ModuleInstance>();

      public ModuleGroup(string name)
      {
        Name = name;
      }
    }

    private class ModuleInstance
    {
      public ModuleGroup ModuleGroup { get; }
      public Guid MVID { get; }
      public readonly Dictionary<TypeFqnAndMethodName, MethodGroup> MethodGroupsByName = new Dictionary<TypeFqnAndMethodName, MethodGroup>();
      /// <summary>
      /// Maps a token to its IL hash. CalculateIlHashes and Outdate's CacheHashes fill it, so a
      /// repeated lookup skips reading metadata.
      /// </summary>
      public readonly Dictionary<MetadataToken, long> MethodHashCache = new Dictionary<MetadataToken, long>();
      public ModuleInstance(ModuleGroup moduleGroup, Guid mvid)
      {
        ModuleGroup = moduleGroup;
        MVID = mvid;
      }

      public static string GetModuleName(IModuleMetadata module)
      {
        return module.ModulePath.Name;
      }

      /// <summary>
      /// This uses the indexer, so a token that is already cached takes the newer hash instead of
      /// throwing.
      /// </summary>
      public void CacheHashes(List<KeyValuePair<MetadataToken, long>> caches)
      {
        foreach (var (token, hash) in caches)
        {
          MethodHashCache[token] = hash;
        }
      }
    }

    private class MethodGroup
    {
      public ModuleInstance ModuleInstance { get; }
      public TypeFqnAndMethodName TypeFqnAndMethodName { get; }
      /// <summary>
      /// AddMethod files methods that have no IL hash under key 0.
      /// </summary>
      public readonly Dictionary<long, MethodInstance> MethodsByHash = new Dictionary<long, MethodInstance>();

      public MethodGroup(ModuleInstance moduleInstance, TypeFqnAndMethodName typeFqnAndMethodName)
      {
        ModuleInstance = moduleInstance;
        TypeFqnAndMethodName = typeFqnAndMethodName;
      }
    }

    private class MethodInstance
    {
      public long Hash { get; }
      /// <summary>
      /// This is settable because AddSurvivedMethod moves an instance into a group of another
      /// module instance. IssueLocation references to the instance stay valid after the move.
      /// </summary>
      public MethodGroup MethodGroup { get; set; }
      public readonly Dictionary<IssueId, IssueLocation> Issues = new Dictionary<IssueId, IssueLocation>();

      public MethodInstance(MethodGroup methodGroup, long hash)
      {
        MethodGroup = methodGroup;
        Hash = hash;
      }
    }

    private class IssueLocation
    {
      /// <summary>
      /// Back-references from one issue to every method instance that holds it, so RemoveIssue can
      /// reach them without searching the tree.
      /// </summary>
      public readonly List<MethodInstance> Entries = new List<MethodInstance>();
    }

    private readonly Dictionary<string, ModuleGroup> myModuleGroups =
      new Dictionary<string, ModuleGroup>();

    private readonly Dictionary<IssueId, IssueLocation> myIssues =
      new Dictionary<IssueId, IssueLocation>();

    public IssuesArchive()
    {
      OnIssueOutdated = new Signal<IssueId>(nameof(OnIssueOutdated));
    }

    public ISignal<IssueId> OnIssueOutdated { get; }

    /// <summary>
    /// Only persisted methods get a hash. A cache hit never touches the Lazy metadata, so metadata
    /// loads only on the first miss. A null result is not cached and is computed again on the next
    /// call.
    /// </summary>
    public void CalculateIlHashes(Lazy<IModuleMetadata> metadata,
      RuntimeModule module)
    {
      var moduleInstance = GetModuleInstance(
        module.Module.Path.Name, module.Module.MVID);
      foreach (var runtimeMethod in module.Methods.Where(f =>
        f.Method.IsPersisted))
      {
        if (moduleInstance.MethodHashCache.TryGetValue(runtimeMethod.Token,
          out var hash))
        {
          runtimeMethod.Method.IlHash = hash;
          continue;
        }

        runtimeMethod.Method.IlHash =
          metadata.Value.CalculateHash(runtimeMethod.Token);
        if (runtimeMethod.Method.IlHash.HasValue)
        {
          moduleInstance.MethodHashCache.Add(
            runtimeMethod.Token, runtimeMethod.Method.IlHash.Value);
        }
      }
    }

    /// <summary>
    /// Finds or creates the module instance, method group and method instance for a frame, then
    /// links the issue and the instance both ways.
    /// </summary>
    private void AddMethod([JetBrains.Annotations.NotNull] Method method,
      IssueId issueId, IssueLocation issueLocation)
    {
      var moduleInstance = GetModuleInstance(
        method.Module.Path.Name, method.Module.MVID);

      var methodGroupName = new TypeFqnAndMethodName(method);
      if (!moduleInstance.MethodGroupsByName.TryGetValue(
        methodGroupName, out var methodGroup))
      {
        methodGroup = new MethodGroup(moduleInstance, methodGroupName);
        moduleInstance.MethodGroupsByName.Add(methodGroupName, methodGroup);
      }

      // A missing hash becomes 0, so all hashless methods with the same name share one instance.
      var hash = method.IlHash ?? 0;
      if (!methodGroup.MethodsByHash.TryGetValue(hash, out var methodInstance))
      {
        methodInstance = new MethodInstance(methodGroup, hash);
        methodGroup.MethodsByHash.Add(hash, methodInstance);
      }

      // A method that appears in several frames of one stack is linked to the issue only once.
      if (!methodInstance.Issues.ContainsKey(issueId))
      {
        methodInstance.Issues.Add(issueId, issueLocation);
        issueLocation.Entries.Add(methodInstance);
      }
    }

    private ModuleInstance GetModuleInstance(
      string moduleName, Guid mvid)
    {
      if (!myModuleGroups.TryGetValue(moduleName, out var moduleGroup))
      {
        moduleGroup = new ModuleGroup(moduleName);
        myModuleGroups.Add(moduleName, moduleGroup);
      }

      if (!moduleGroup.ModulesByMVID.TryGetValue(mvid, out var moduleInstance))
      {
        moduleInstance = new ModuleInstance(moduleGroup, mvid);
        moduleGroup.ModulesByMVID.Add(mvid, moduleInstance);
      }

      return moduleInstance;
    }

    /// <summary>
    /// myIssues.Add throws if the issue id is already archived. Null frames and methods from
    /// modules with an empty MVID are skipped and never indexed.
    /// </summary>
    public void AddIssue(MatchedIssue matchedIssue)
    {
      var issueLocation = new IssueLocation();
      myIssues.Add(matchedIssue.IssueId, issueLocation);
      foreach (var frame in matchedIssue.StackTrace.StackFrames.Where((
        StackFrame frame) =>
      {
        return (frame != null) && (frame.Method.Module.MVID != Guid.Empty);
      }).Select(frame => frame.Method))
      {
        AddMethod(frame, matchedIssue.IssueId, issueLocation);
      }
    }

    public void RemoveIssue(IssueId issueId)
    {
      // The indexer throws for an unknown id, so only archived issues may be removed.
      var issueLocation = myIssues[issueId];
      foreach (var method in issueLocation.Entries)
      {
        RemoveIssueEntry(issueId, method);
      }

      myIssues.Remove(issueId);
    }

    /// <summary>
    /// Outdate enumerates collections at nested levels. Each flag is true when the entry lies
    /// outside the branch being enumerated, so only collections not under enumeration are changed.
    /// Outside Outdate the group name is null, every flag is true, and emptied methods and method
    /// groups are pruned fully.
    /// </summary>
    private void RemoveIssueEntry(IssueId issueId, MethodInstance method)
    {
      var methodGroup = method.MethodGroup;
      var moduleInstance = methodGroup.ModuleInstance;
      var moduleGroup = moduleInstance.ModuleGroup;

      var isOtherModuleGroup =
        moduleGroup.Name != myIteratingModuleGroupName;
      var isOtherModuleInstance = isOtherModuleGroup ||
        moduleInstance.MVID != myIteratingModuleMVID;
      var isOtherMethodGroup = isOtherModuleInstance ||
        methodGroup.TypeFqnAndMethodName != myIteratingMethodGroupName;
      var isOtherMethod = isOtherMethodGroup ||
        method.Hash != myIteratingMethodHash;
      // The method whose Issues Outdate is looping over stays untouched, because changing that
      // dictionary mid-enumeration would throw. Outdate does not carry that method into the
      // target.
      if (!isOtherMethod) return;

      method.Issues.Remove(issueId);
      // Pruning stops while the instance still has issues, or when its group's MethodsByHash is
      // the dictionary being enumerated.
      if (method.Issues.Count != 0 || !isOtherMethodGroup) return;

      methodGroup.MethodsByHash.Remove(method.Hash);
      if (methodGroup.MethodsByHash.Count != 0 || !isOtherModuleInstance) return;

      // Module instances and module groups are never removed here; Outdate replaces or drops them.
      moduleInstance.MethodGroupsByName
        .Remove(methodGroup.TypeFqnAndMethodName);
    }

    #region iteration state
    /// <summary>
    /// Tracks the position of Outdate's loops for RemoveIssueEntry. Only the group name is reset
    /// afterwards, and null there means no outdating is in progress.
    /// </summary>
    private string myIteratingModuleGroupName;
    private Guid myIteratingModuleMVID;
    private TypeFqnAndMethodName myIteratingMethodGroupName;
    private long myIteratingMethodHash;
    #endregion

    public void Outdate(IModuleMetadata module)
    {
      // Returns without changes when the image body is not loaded or when no issue is filed under
      // this module name.
      if (!module.IsImageBodyLoaded) return;

      var moduleName = ModuleInstance.GetModuleName(module);
      if (!myModuleGroups.TryGetValue(moduleName, out var moduleGroup)) return;
      myIteratingModuleGroupName = moduleName;

      // A newly created target is not registered yet. It joins the group only at the end, and only
      // if something moved into it.
      if (!moduleGroup.ModulesByMVID.TryGetValue(
        module.MVID, out var targetModule))
      {
        targetModule = new ModuleInstance(moduleGroup, module.MVID);
      }

      foreach (var (mvid, moduleInstance) in moduleGroup.ModulesByMVID)
      {
        // The instance with the reloaded MVID is itself the target, so it is not compared. An
        // empty MVID never counts as a match, so an instance with an empty MVID is rechecked as
        // well.
        if (module.MVID != Guid.Empty && module.MVID == mvid) continue;
        myIteratingModuleMVID = mvid;
        foreach (var (typeFqnAndMethodName, methodGroup)
          in moduleInstance.MethodGroupsByName)
        {
          myIteratingMethodGroupName = typeFqnAndMethodName;

          var hashes = module.GetMethodsHashes(
            typeFqnAndMethodName);
          // Hashes are cached in the target before the comparison, so a later CalculateIlHashes
          // finds them by token.
          targetModule.CacheHashes(hashes);
          OutdateMethodGroup(methodGroup, hashes, targetModule);
        }
      }

      // Clearing waits until after the loop because ModulesByMVID was being enumerated. The group
      // ends holding only the target, or is removed when nothing survived.
      if (targetModule.MethodGroupsByName.Count != 0)
      {
        moduleGroup.ModulesByMVID.Clear();
        moduleGroup.ModulesByMVID.Add(targetModule.MVID, targetModule);
      }
      else
      {
        myModuleGroups.Remove(moduleName);
      }
      // Resetting the name makes later RemoveIssue calls prune at every level again.
      myIteratingModuleGroupName = null;
    }

    private void OutdateMethodGroup(
      MethodGroup outdatingMethodGroup,
      List<KeyValuePair<MetadataToken, long>> hashes,
      ModuleInstance targetModule)
    {
      var survivedMethods = new List<MethodInstance>(outdatingMethodGroup.MethodsByHash.Count);

      foreach (var (outdatingMethodHash, method) in outdatingMethodGroup.MethodsByHash)
      {
        myIteratingMethodHash = outdatingMethodHash;

        // For example, archived hashes 5 and 9 against new hashes [9] outdate 5 and keep 9. If the
        // new module has no method of that name, hashes is empty, All returns true, and every
        // instance is outdated.
        var methodIsOutdated = hashes.All(f => f.Value != outdatingMethodHash);

        if (methodIsOutdated)
        {
          foreach (var (issueId, _) in method.Issues)
          {
            RemoveIssue(issueId);
            // The event fires after removal, so handlers see the archive without the issue.
            OnIssueOutdated.Fire(issueId);
          }

          continue;
        }

        survivedMethods.Add(method);
      }

      // The target group is created only when something survived, so an empty group never keeps
      // the module group alive.
      if (survivedMethods.Count != 0)
      {
        AddSurvivedMethod(
          survivedMethods,
          GetTargetMethodGroup(targetModule, outdatingMethodGroup));
      }
    }

    private static void AddSurvivedMethod(
      List<MethodInstance> survivedMethods,
      MethodGroup targetMethodGroup)
    {
      foreach (var survivedMethod in survivedMethods)
      {
        // If the hash is not yet in the target group, the instance itself moves. Otherwise its
        // issues merge into the existing instance, and each IssueLocation is repointed from the
        // survivor to that instance.
        if (!targetMethodGroup.MethodsByHash.TryGetValue(
          survivedMethod.Hash, out var existingMethod))
        {
          MoveMethod(survivedMethod);
        }
        else
        {
          MergeIssues(survivedMethod, existingMethod);
        }
      }

      void MoveMethod(MethodInstance survivedMethod)
      {
        survivedMethod.MethodGroup = targetMethodGroup;
        targetMethodGroup.MethodsByHash.Add(survivedMethod.Hash, survivedMethod);
      }

      void MergeIssues(MethodInstance survivedMethod,
        MethodInstance existingMethod)
      {
        foreach (var (issueId, location) in survivedMethod.Issues)
        {
          // Issues already on the existing instance are left as they are.
          if (!existingMethod.Issues.ContainsKey(issueId))
          {
            existingMethod.Issues.Add(issueId, location);
            location.Entries.Remove(survivedMethod);
            location.Entries.Add(existingMethod);
          }
        }
      }
    }

    private static MethodGroup GetTargetMethodGroup(
      ModuleInstance targetModule,
      MethodGroup outdatingMethodGroup)
    {
      if (!targetModule.MethodGroupsByName.TryGetValue(
        outdatingMethodGroup.TypeFqnAndMethodName, out var targetMethodGroup))
      {
        targetMethodGroup = new MethodGroup(
          targetModule, outdatingMethodGroup.TypeFqnAndMethodName);
        targetModule.MethodGroupsByName.Add(
          outdatingMethodGroup.TypeFqnAndMethodName, targetMethodGroup);
      }

      return targetMethodGroup;
    }
  }
}
