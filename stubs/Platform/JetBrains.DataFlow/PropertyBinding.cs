// Stand-in for the maker's data-flow library (JetBrains.DataFlow.PropertyBinding): keeps two properties equal while a
// lifetime lives; the second takes the first's value at once.
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class PropertyBinding
  {
    public static void CreateBidirectional<T>(Lifetime lifetime, IProperty<T> first, IProperty<T> second)
    {
      second.Value = first.Value;
      first.Change.Advise(lifetime, args => second.Value = args.New);
      second.Change.Advise(lifetime, args => first.Value = args.New);
    }
  }
}
