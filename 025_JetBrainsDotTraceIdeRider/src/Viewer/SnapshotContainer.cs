// Stand-in for the profiler's opening of snapshot files through its snapshot reader: the builder reads no file, it
// gives the container of a path the data of the snapshot registered for it (PerformanceSnapshot.Read, in
// CallTreeSnapshot.cs, or a processing's data); the container makes the snapshot's components from that data, and
// the statistics count the snapshots opened by reason (kept, not sent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Application.Components;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DotTrace.DataStructures.Snapshot;
using JetBrains.DotTrace.Features.Remoting.Interfaces;
using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.DotTrace.Features.SnapshotComponents
{
  /// <summary>
  /// The component container of an opened snapshot: the snapshot's data given to it, and its components, each made on
  /// first request with its constructor's parameters taken from the container (then from the parent container), the
  /// snapshot's lifetime for a Lifetime. A component whose constructor throws is not made; the request fails with it.
  /// </summary>
  public class SnapshotComponentContainer : IComponentContainer
  {
    private readonly object myLock = new object();
    private readonly Lifetime myLifetime;
    private readonly IComponentContainer myParent;
    private readonly List<object> myInstances;
    private readonly List<Type> myComponentTypes;

    public SnapshotComponentContainer(Lifetime lifetime, IComponentContainer parent, IEnumerable<object> data, IEnumerable<Type> componentTypes)
    {
      myLifetime = lifetime;
      myParent = parent;
      myInstances = data.ToList();
      myComponentTypes = componentTypes.ToList();
    }

    public T GetComponent<T>() => (T) Resolve(typeof(T)) ?? throw new InvalidOperationException($"No component {typeof(T)}");

    private object Resolve(Type type)
    {
      if (type == typeof(Lifetime))
        return myLifetime;
      lock (myLock)
      {
        var instance = myInstances.FirstOrDefault(type.IsInstanceOfType);
        if (instance != null)
          return instance;
        var componentType = myComponentTypes.FirstOrDefault(type.IsAssignableFrom);
        if (componentType != null)
        {
          instance = Create(componentType);
          myComponentTypes.Remove(componentType);
          myInstances.Add(instance);
          return instance;
        }
      }
      return myParent == null ? null : typeof(ComponentContainerEx).GetMethod(nameof(ComponentContainerEx.TryGetComponent))
        ?.MakeGenericMethod(type).Invoke(null, new object[] {myParent});
    }

    private object Create(Type type)
    {
      var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
      var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
      try
      {
        return constructor.Invoke(arguments);
      }
      catch (TargetInvocationException e)
      {
        throw e.InnerException ?? e;
      }
    }
  }

  /// <summary>
  /// Builds the containers of the snapshots the IDE opens, from the snapshots read (a snapshot of the reader stands
  /// for each path): a snapshot that is processed first gets the converter components, one read gets the snapshot
  /// components.
  /// </summary>
  public class SnapshotComponentContainerBuilder : ISnapshotComponentContainerBuilder
  {
    private readonly Dictionary<FileSystemPath, Func<Lifetime, IEnumerable<object>>> mySnapshots = new Dictionary<FileSystemPath, Func<Lifetime, IEnumerable<object>>>();
    private readonly IReadOnlyList<Type> mySnapshotComponents;
    private readonly IReadOnlyList<Type> myConvertorComponents;

    /// <param name="componentsAssembly">Where the [SnapshotComponent] and [SnapshotConvertorComponent] classes are.</param>
    public SnapshotComponentContainerBuilder(Assembly componentsAssembly)
    {
      var types = componentsAssembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();
      mySnapshotComponents = types.Where(t => t.IsDefined(typeof(SnapshotComponentAttribute), false)).ToList();
      myConvertorComponents = types.Where(t => t.IsDefined(typeof(SnapshotConvertorComponentAttribute), false)).ToList();
    }

    /// <summary>The snapshot read at the path: the data its container holds, made for the container's lifetime.</summary>
    public void Register(FileSystemPath path, Func<Lifetime, IEnumerable<object>> read)
    {
      lock (mySnapshots) mySnapshots[path] = read;
    }

    public IDataProvider<IComponentContainer> BuildSnapshotComponentContainer(Lifetime lifetime, FileSystemPath path, string presentableName,
      SnapshotOpeningScenario scenario, IComponentContainer parentContainer)
    {
      Func<Lifetime, IEnumerable<object>> read;
      lock (mySnapshots)
        if (!mySnapshots.TryGetValue(path, out read))
          return DataProviders.Null<IComponentContainer>();
      var data = read(lifetime).ToList();
      var components = data.OfType<JetBrains.DotTrace.Features.ConverterComponents.Local.SnapshotProcessorComponent>().Any() ? myConvertorComponents : mySnapshotComponents;
      return DataProviders.Create<IComponentContainer>(new SnapshotComponentContainer(lifetime, parentContainer, data, components));
    }
  }

  /// <summary>The snapshots opened, by the reason they were opened for.</summary>
  public class SnapshotStatistics : ISnapshotStatistics
  {
    private readonly Dictionary<string, int> myOpened = new Dictionary<string, int>();

    public void SnapshotOpened(string openReason)
    {
      lock (myOpened) myOpened[openReason] = myOpened.TryGetValue(openReason, out var count) ? count + 1 : 1;
    }

    public IReadOnlyDictionary<string, int> Opened
    {
      get
      {
        lock (myOpened) return new Dictionary<string, int>(myOpened);
      }
    }
  }
}
