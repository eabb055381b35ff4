// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.BaseRules.BaseDynamicRule): the base of dynamic completion
// sources; the prefix an item was made for is kept in its user data under PrefixKey.
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.BaseRules
{
  public abstract class BaseDynamicRule
  {
    public static readonly Key<string> PrefixKey = new Key<string>("BaseDynamicRule.Prefix");
  }
}
