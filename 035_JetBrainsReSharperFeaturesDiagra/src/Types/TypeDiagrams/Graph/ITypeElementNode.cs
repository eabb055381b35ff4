using System;
using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ReSharper.Feature.Services.IoC;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph
{
  /// <summary>
  /// A node for a code element; it keeps the element's identity after the element becomes invalid.
  /// </summary>
  public interface IDeclaredElementNode : IDiagramGraphNode, System.IDisposable
  {
    [CanBeNull]
    IClrDeclaredElement DeclaredElement { get; }

    /// <summary>Whether the element can still be had and is valid.</summary>
    bool IsPsiValid();
  }

  /// <summary>
  /// What kind of type a node stands for; a type can be of several kinds.
  /// </summary>
  [Flags]
  public enum TypeElementNodeType
  {
    Unknown = 0,
    Interface = 1,
    Struct = 2,
    Abstract = 4,
    Util = 8,
    LogicOwner = 16
  }

  /// <summary>
  /// A node for a type.
  /// </summary>
  public interface ITypeElementNode : IDeclaredElementNode
  {
    [CanBeNull]
    ITypeElement TypeElement { get; }

    TypeElementNodeType NodeType { get; set; }

    [CanBeNull]
    IPsiSourceFile GetPsiSourceFile();
  }

  /// <summary>
  /// A node for a type that is a component of the container.
  /// </summary>
  public interface IComponentNode : ITypeElementNode
  {
    IComponentDescription Description { get; }
    IoCType ComponentType { get; }
  }
}
