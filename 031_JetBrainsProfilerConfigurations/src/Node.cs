using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Profiler.Configurations {
  /// <summary>
  /// A node of the option tree; the editor walks <see cref="Children"/> depth-first, and a node without
  /// children returns null.
  /// </summary>
  public abstract class Node {
    public virtual List<Node> Children {
      get { return null; }
    }
  }

  /// <summary>
  /// A branch keyed by an OS, action or runtime; its children are the values of the map, in its order.
  /// </summary>
  public abstract class DictNode<TKey> : Node {
    public abstract Dictionary<TKey, Node> ChildrenDict { get; }

    public override List<Node> Children {
      get { return ChildrenDict.Values.ToList(); }
    }
  }

  /// <summary>
  /// An option or header, shown by the editor and never walked into.
  /// </summary>
  public abstract class LeafNode : Node {
  }

  /// <summary>
  /// An option that takes one member of <typeparamref name="T"/>; the editor reads the enum type from this
  /// base type's type argument, so an option derives from it directly.
  /// </summary>
  public abstract class EnumValueNode<T> : LeafNode, IEnumValue {
    protected abstract IEnumerable<T> Values { get; }

    IEnumerable<object> IEnumValue.Values {
      get { return Values.Cast<object>(); }
    }

    public abstract Dictionary<Type, string> BindTo { get; }
  }

  /// <summary>
  /// An option that is on or off.
  /// </summary>
  public abstract class BooleanValueNode : LeafNode, IValue {
    public abstract Dictionary<Type, string> BindTo { get; }
  }
}
