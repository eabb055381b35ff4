/*
 * Keeps a tree of processes indexed by id and built from start and stop events that may arrive in
 * any order. Each node owns a lifetime that is handed to its MonitoringProcessInfo and terminated
 * when the process stops. A start event for an unknown parent creates a stub for that parent, and
 * a later start event for a stub fills in its image name and attaches it to its parent. A stopped
 * process stays in the tree while any descendant is alive, and removal then moves up through
 * stopped ancestors. The class has no locking.
 */
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Implementation
{
  public class ProcessTree
  {
    /// <summary>
    /// Holds only the newest node for each id; older nodes replaced after id reuse stay reachable
    /// only through their parent's Children.
    /// </summary>
    private readonly Dictionary<int, ProcessNode> myProcessTree = new Dictionary<int, ProcessNode>();
    private static readonly ILogger ourLogger = Logger.GetLogger<ProcessTree>();

    public MonitoringProcessInfo CreateProcessStub(int processId)
    {
      // Uses Dictionary.Add, so this throws if the id is already in the tree.
      return CreateProcessStubNode(processId).Process;
    }

    private ProcessNode CreateProcessStubNode(int processId)
    {
      // A stub has an empty image name and no parent, and it counts as alive until a stop event
      // arrives.
      var processNode = new ProcessNode(processId, string.Empty, null);
      myProcessTree.Add(processId, processNode);
      return processNode;
    }

    [CanBeNull]
    public MonitoringProcessInfo GetProcess(int processId)
    {
      if (!myProcessTree.TryGetValue(processId, out var processNode))
        return null;

      return processNode.Process;
    }

    public MonitoringProcessInfo OnProcessStart(int processId, string imageName, int parentProcessId)
    {
      if (!myProcessTree.TryGetValue(parentProcessId, out var parentProcessNode))
      {
        ourLogger.Trace("no parent process found, create");
        parentProcessNode = CreateProcessStubNode(parentProcessId);
      }

      if (myProcessTree.TryGetValue(processId, out var processNode))
      {
        // The existing node is reused when it is an unattached stub or already sits under this
        // parent. Its image name is overwritten, and it is attached only if it had no parent.
        if (processNode.Parent == null || processNode.Parent.Process.ProcessId == parentProcessId)
        {
          ourLogger.Trace("Ahead process found");
          processNode.Process.ImageName = imageName;
          if (processNode.Parent == null)
          {
            processNode.Parent = parentProcessNode;
            parentProcessNode.Children.Add(processNode);
          }
        }
        else
        {
          ourLogger.Trace("Another process found, child of {0}, replace", processNode.Parent.Process.ProcessId);
          // Example: id 100 is a child of 4 and starts again under 8. A new node is created under
          // 8 and replaces the index entry, while the old node stays in 4's Children.
          processNode = CreateProcessNode(processId, imageName, parentProcessNode);
        }
      }
      else
      {
        ourLogger.Trace("No process found, register");
        processNode = CreateProcessNode(processId, imageName, parentProcessNode);
      }

      return processNode.Process;
    }

    private ProcessNode CreateProcessNode(int processId, string imageName, ProcessNode parentProcessNode)
    {
      var processNode = new ProcessNode(processId, imageName, parentProcessNode);
      // The indexer overwrites any older node with the same id instead of throwing.
      myProcessTree[processId] = processNode;
      parentProcessNode.Children.Add(processNode);
      return processNode;
    }

    private class ProcessNode
    {
      [CanBeNull]
      public ProcessNode Parent { get; set; }

      public readonly List<ProcessNode> Children = new List<ProcessNode>();
      public MonitoringProcessInfo Process { get; }

      public bool IsAlive { get; private set; } = true;
      private LifetimeDefinition ProcessLifetimeDefinition { get; } = new LifetimeDefinition();

      public ProcessNode(int processId, string imageName, ProcessNode parent)
      {
        Parent = parent;
        Process = new MonitoringProcessInfo(processId, ProcessLifetimeDefinition.Lifetime, imageName);
      }

      /// <summary>
      /// Adds descendants in pre-order and leaves out this node. Example: children B (which has
      /// child C) and D give [B, C, D].
      /// </summary>
      public void Dfs(List<MonitoringProcessInfo> children)
      {
        foreach (var child in Children)
        {
          children.Add(child.Process);
          child.Dfs(children);
        }
      }

      public void OnStop()
      {
        ProcessLifetimeDefinition.Terminate();
        IsAlive = false;
      }

      /// <summary>
      /// Walks the whole subtree, and is true if any descendant at any depth has not stopped.
      /// </summary>
      public bool HasAliveChildren
      {
        get
        {
          return Children.Any(f => f.IsAlive || f.HasAliveChildren);
        }
      }
    }

    /// <summary>
    /// Unknown ids are ignored. The process lifetime always ends here, but the node is removed only
    /// once no descendant is alive.
    /// </summary>
    public void OnProcessStop(int processId)
    {
      if (!myProcessTree.TryGetValue(processId, out var node))
      {
        ourLogger.Trace("No process found {0}", processId);
        return;
      }

      node.OnStop();

      if (!node.HasAliveChildren)
      {
        RemoveProcess(node);
      }
      else
      {
        ourLogger.Trace("Has alive children, keep alive");
      }
    }

    private void RemoveProcess(ProcessNode processNode)
    {
      ourLogger.Trace("Removing process {0} ", processNode.Process.ProcessId);
      // The index entry is removed only if it still points to this node, because a newer node with
      // the same id may have replaced it.
      if (myProcessTree.TryGetValue(processNode.Process.ProcessId, out var indexedProcessNode) 
        && ReferenceEquals(indexedProcessNode, processNode))
      {
        ourLogger.Trace("Removing process index");
        myProcessTree.Remove(processNode.Process.ProcessId);
      }
      else
      {
        ourLogger.Trace("Removing process not indexed");
      }

      var parent = processNode.Parent;
      if (parent != null)
      {
        parent.Children.Remove(processNode);
        // Removal moves up to the parent only if the parent has stopped and has no other live
        // descendant. A stub parent that never received a stop event counts as alive and stays.
        if (!parent.IsAlive && !parent.HasAliveChildren)
        {
          RemoveProcess(parent);
        }
        else
        {
          ourLogger.Trace("Parent process has alive children {0}", parent.Process.ProcessId);
        }
      }
      else
      {
        ourLogger.Trace("Process has no parent");
      }
    }


    /// <summary>
    /// Returns all descendants of the process, not only its direct children, and an empty list for
    /// an unknown id.
    /// </summary>
    public List<MonitoringProcessInfo> GetChildren(int processId)
    {
      var result = new List<MonitoringProcessInfo>();
      if (myProcessTree.TryGetValue(processId, out var processNode))
      {
        processNode.Dfs(result);
      }

      return result;
    }
  }
}
