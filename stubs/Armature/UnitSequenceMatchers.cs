// Stand-in for Armature (Armature.Core.IUnitSequenceMatcher, Armature.Core.UnitSequenceMatcher): a build
// plan, a matcher of the chain of units being built that holds build actions by stage.
using System.Collections.Generic;

namespace Armature.Core
{
  public interface IUnitSequenceMatcher
  {
    /// <summary>Adds the actions of every plan matching the sequence to <paramref name="actions"/>.</summary>
    void CollectActions(IReadOnlyList<UnitInfo> sequence, MatchedActions actions);
  }

  /// <summary>The actions found for a unit, one per stage: a later plan overrides an earlier one, and a
  /// plan with a tag (a default plan) never overrides one without.</summary>
  public class MatchedActions
  {
    private readonly Dictionary<object, (IBuildAction action, bool isDefault)> myActions =
      new Dictionary<object, (IBuildAction, bool)>();

    public void Add(object stage, IBuildAction action, bool isDefault)
    {
      if (isDefault && myActions.TryGetValue(stage, out var existing) && !existing.isDefault)
        return;
      myActions[stage] = (action, isDefault);
    }

    public bool IsEmpty => myActions.Count == 0;

    public IBuildAction Get(object stage) => myActions.TryGetValue(stage, out var found) ? found.action : null;
  }
}

namespace Armature.Core.UnitSequenceMatcher
{
  /// <summary>Matches when the unit being built (the last of the sequence) matches its unit matcher.</summary>
  public class LastUnitSequenceMatcher : IUnitSequenceMatcher
  {
    private readonly IUnitMatcher myUnitMatcher;
    private readonly object myTag;
    private readonly List<KeyValuePair<object, IBuildAction>> myActions = new List<KeyValuePair<object, IBuildAction>>();

    public LastUnitSequenceMatcher(IUnitMatcher unitMatcher, object tag = null)
    {
      myUnitMatcher = unitMatcher;
      myTag = tag;
    }

    public IUnitSequenceMatcher AddBuildAction(object stage, IBuildAction action)
    {
      myActions.Add(new KeyValuePair<object, IBuildAction>(stage, action));
      return this;
    }

    public void CollectActions(IReadOnlyList<UnitInfo> sequence, MatchedActions actions)
    {
      if (sequence.Count == 0 || !myUnitMatcher.Matches(sequence[sequence.Count - 1]))
        return;
      foreach (var pair in myActions)
        actions.Add(pair.Key, pair.Value, myTag != null);
    }

    public override string ToString() => myUnitMatcher.ToString();
  }

  /// <summary>Matches any sequence and passes it on to its children, in order.</summary>
  public class AnyUnitSequenceMatcher : IUnitSequenceMatcher
  {
    private readonly List<IUnitSequenceMatcher> myChildren;

    public AnyUnitSequenceMatcher(params IUnitSequenceMatcher[] children)
    {
      myChildren = new List<IUnitSequenceMatcher>(children);
    }

    public void CollectActions(IReadOnlyList<UnitInfo> sequence, MatchedActions actions)
    {
      foreach (var child in myChildren)
        child.CollectActions(sequence, actions);
    }
  }
}
