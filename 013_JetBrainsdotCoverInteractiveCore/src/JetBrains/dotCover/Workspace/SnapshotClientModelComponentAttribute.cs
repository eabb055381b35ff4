using System;

namespace JetBrains.dotCover.Workspace
{
  /// <summary>
  /// Marks a class of which each opened snapshot gets one instance, made by <see cref="SnapshotClientModelContainer"/>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SnapshotClientModelComponentAttribute : Attribute
  {
  }
}
