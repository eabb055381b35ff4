// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.LookupSelection): the selected
// item of a lookup and how firmly it is selected.
using System;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;

namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  public struct LookupSelection : IEquatable<LookupSelection>
  {
    public LookupSelection(ILookupItem item, LookupSelectionKind kind)
    {
      Item = item;
      Kind = kind;
    }

    public ILookupItem Item { get; }
    public LookupSelectionKind Kind { get; }
    public bool IsEmpty => Item == null;

    public bool Equals(LookupSelection other) => ReferenceEquals(Item, other.Item) && Kind == other.Kind;
    public override bool Equals(object obj) => obj is LookupSelection other && Equals(other);
    public override int GetHashCode() => (Item?.GetHashCode() ?? 0) ^ (int) Kind;
    public override string ToString() => IsEmpty ? "(none)" : Item.DisplayName + " (" + Kind + ")";
  }
}
