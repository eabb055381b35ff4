// Stand-in for the IDE platform's compiled icons (JetBrains.UI.Icons.CompiledIcons.CompiledIconClass,
// CompiledIconClassAttribute, CompiledIconId): an icon known by the icon-pack resource that holds it, its index
// there and its name. Plain: it keeps them; loading the picture is the host's.
using System;

namespace JetBrains.UI.Icons.CompiledIcons
{
  public abstract class CompiledIconClass
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CompiledIconClassAttribute : Attribute
  {
    public CompiledIconClassAttribute(string resourcePath, int index, string name)
    {
      ResourcePath = resourcePath;
      Index = index;
      Name = name;
    }

    public string ResourcePath { get; }
    public int Index { get; }
    public string Name { get; }
  }

  public class CompiledIconId : IconId
  {
    public CompiledIconId(string resourcePath, int index, string name)
    {
      ResourcePath = resourcePath;
      Index = index;
      Name = name;
    }

    /// <summary>"assembly;component/path" of the icon pack.</summary>
    public string ResourcePath { get; }
    public int Index { get; }
    public string Name { get; }

    public override bool Equals(object obj) => obj is CompiledIconId other && other.ResourcePath == ResourcePath && other.Index == Index;
    public override int GetHashCode() => (ResourcePath ?? "").GetHashCode() ^ Index;
    public override string ToString() => Name;
  }
}

namespace JetBrains.UI.ThemedIcons
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
