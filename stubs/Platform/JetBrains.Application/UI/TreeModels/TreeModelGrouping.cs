// Stand-in for the IDE platform's tree models (JetBrains.Application.UI.TreeModels.TreeModelGrouping, UpdateKind,
// .API.ITreeGroupProvider): the named ways of grouping the values of a tree, and the kinds of update a browser is
// asked for. Plain: a grouping holds its name and group providers.
using System.Collections.Generic;

namespace JetBrains.Application.UI.TreeModels
{
  /// <summary>A named way of grouping the nodes of a tree.</summary>
  public abstract class TreeModelGrouping
  {
    protected TreeModelGrouping(string name)
    {
      Name = name;
    }

    public string Name { get; }
    public override string ToString() => Name;
  }

  /// <summary>A named way of grouping the values of a tree.</summary>
  public class TreeModelGrouping<T> : TreeModelGrouping
  {
    public TreeModelGrouping(string name, params API.ITreeGroupProvider<T>[] groups) : base(name)
    {
      Groups = groups;
    }

    public IList<API.ITreeGroupProvider<T>> Groups { get; }
  }

  /// <summary>What a tree browser must update: nothing, the presentation (a soft clear), or the model too (a nested
  /// structure update, a rebuilt tree and an update of all are ones of the model).</summary>
  public enum UpdateKind
  {
    Update_None,
    Update_ViewOnly,
    Update_ViewAndModel,
    NestedStructureUpdate = Update_ViewAndModel,
    Update = Update_ViewOnly,
    RebuildTree = Update_ViewAndModel,
    SoftClear = Update_ViewOnly,
    All = Update_ViewAndModel
  }
}

namespace JetBrains.Application.UI.TreeModels.API
{
  public interface ITreeGroupProvider<in T>
  {
  }
}
