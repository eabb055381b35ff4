// Stand-in for the IDE platform's icons (JetBrains.Application.Icons.CompiledIconsCs): an icon compiled into a
// class that gives its image per theme, and the icon's id made from that class.
using System;
using JetBrains.Application.UI.Icons.Images;

namespace JetBrains.Application.Icons.CompiledIconsCs
{
  public abstract class CompiledIconCsClass
  {
    public abstract ThemedIconThemeImage[] GetThemeImages();
  }

  public class CompiledIconCsId : JetBrains.UI.Icons.IconId
  {
    public CompiledIconCsId(Type type)
    {
      Type = type;
      SimpleName = new CompiledIconCsName(type.Name);
    }

    public Type Type { get; }

    /// <summary>The icon's name: its class's name.</summary>
    public CompiledIconCsName SimpleName { get; }

    public override string ToString() => Type.FullName;
  }

  public readonly struct CompiledIconCsName
  {
    private readonly string myName;

    public CompiledIconCsName(string name)
    {
      myName = name;
    }

    public string ToRuntimeString() => myName;

    public override string ToString() => myName;
  }
}
