// Stand-in for the IDE platform's component model (JetBrains.Application.ShellComponentAttribute, ShellFeaturePartAttribute,
// JetBrains.Application.Parts.InstantiationRequirement): the mark of a class the shell creates once and whether it is
// created at start. Plain markers: the host that creates components is not rebuilt.
using System;
using JetBrains.Application.Parts;

namespace JetBrains.Application
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ShellComponentAttribute : Attribute
  {
    public InstantiationRequirement Requirement { get; set; } = InstantiationRequirement.DeadlockSafe;
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ShellFeaturePartAttribute : Attribute
  {
  }
}

namespace JetBrains.Application.Parts
{
  public enum InstantiationRequirement { DeadlockSafe, Instantiate }
}

namespace JetBrains.Components
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type
  /// (AssemblyReferenceClass_ComponentModel stands in JetBrains.Application, where part 034's file finds it).</summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.Logging
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.Resources.Shell
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.ExternalIntegration
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.Threading.Dispatcher
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Util.Extension
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.UI.Controls.TreeView
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
