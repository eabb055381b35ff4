using System.IO;
using JetBrains.Application.UI.Diagramming.API;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  /// <summary>
  /// A route from one module to another that it reaches only through others; shown while paths
  /// are shown and the modules between are hidden.
  /// </summary>
  public class ModulesPathEdge : IDiagramGraphEdge
  {
    public ModulesPathEdge(IDiagramGraphNode source, IDiagramGraphNode target)
    {
      Source = source;
      Target = target;
      IsValid = true;
    }

    public IDiagramGraphNode Source { get; }
    public IDiagramGraphNode Target { get; }
    public string Name => Source.Name + " ~> " + Target.Name;
    public bool IsValid { get; set; }

    public void Dump(TextWriter writer)
    {
      writer.WriteLine(Name);
    }

    public override bool Equals(object obj)
    {
      return obj is ModulesPathEdge other && Equals(Source, other.Source) && Equals(Target, other.Target);
    }

    public override int GetHashCode()
    {
      return (Source?.GetHashCode() ?? 0) * 397 ^ (Target?.GetHashCode() ?? 0);
    }
  }
}
