using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Workspace
{
  /// <summary>
  /// The container of one opened snapshot: it holds the snapshot's services (given by the workspace) and creates the
  /// snapshot client model components of the given assemblies, each once, for the snapshot's lifetime. A constructor
  /// gets that lifetime, components of this container (created first where needed) and components of the parent.
  /// </summary>
  public class SnapshotClientModelContainer : LightContainer
  {
    private readonly Lifetime myLifetime;
    private readonly List<Type> myPendingTypes;

    public SnapshotClientModelContainer(Lifetime lifetime, LightContainer parent, IEnumerable<object> snapshotServices,
      IEnumerable<Assembly> componentAssemblies) : base(parent)
    {
      myLifetime = lifetime;
      foreach (var service in snapshotServices)
        Register(service);

      myPendingTypes = componentAssemblies
        .SelectMany(assembly => assembly.GetTypes())
        .Where(type => !type.IsAbstract && type.GetCustomAttribute<SnapshotClientModelComponentAttribute>() != null)
        .ToList();
      while (myPendingTypes.Count > 0)
        Create(myPendingTypes[0]);
    }

    private object Create(Type type)
    {
      myPendingTypes.Remove(type);
      var constructor = type.GetConstructors().Single();
      var arguments = constructor.GetParameters().Select(parameter => Resolve(type, parameter.ParameterType)).ToArray();
      var component = constructor.Invoke(arguments);
      Register(component);
      return component;
    }

    private object Resolve(Type owner, Type type)
    {
      if (type == typeof(Lifetime)) return myLifetime;
      if (TryGetComponent(type, out var component)) return component;
      var pending = myPendingTypes.FirstOrDefault(type.IsAssignableFrom);
      if (pending != null) return Create(pending);
      throw new InvalidOperationException($"{owner}: no component {type} for the snapshot");
    }
  }
}
