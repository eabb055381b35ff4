// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems.LookupItemUtil): an item's user
// data, and placing it at the top of a sorted list.
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems
{
  public static class LookupItemUtil
  {
    private static readonly Key<object> ourPlacedTopKey = new Key<object>("LookupItemUtil.PlacedTop");

    public static T GetData<T>(ILookupItem item, Key<T> key) => item.GetData(key);

    public static void PlaceTop(ILookupItem item) => item.PutData(ourPlacedTopKey, ourPlacedTopKey);

    public static bool IsPlacedTop(ILookupItem item) => item.GetData(ourPlacedTopKey) != null;
  }
}
