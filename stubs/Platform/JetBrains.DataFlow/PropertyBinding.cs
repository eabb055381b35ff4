// Stand-in for the maker's data-flow library (JetBrains.DataFlow.PropertyBinding): keeps two properties equal, a
// property computed from others up to date, or a target that follows a property of the value a source property holds
// (a fallback while it holds none), while a lifetime lives; the bound property takes its value at once.
using System;
using System.Linq;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class PropertyBinding
  {
    public static readonly Func<Lifetime, IProperty<bool>> False = lifetime => new Property<bool>(lifetime, "False", false);

    public static void CreateBidirectional<T>(Lifetime lifetime, IProperty<T> first, IProperty<T> second)
    {
      second.Value = first.Value;
      first.Change.Advise(lifetime, args => second.Value = args.New);
      second.Change.Advise(lifetime, args => first.Value = args.New);
    }

    /// <summary>The target is true while all the sources are.</summary>
    public static void CreateAndMultibinding(Lifetime lifetime, IProperty<bool> target, params IProperty<bool>[] sources)
    {
      void Update() => target.Value = sources.All(source => source.Value);
      Update();
      foreach (var source in sources)
        source.Change.Advise(lifetime, args => Update());
    }

    /// <summary>The target is the function of the two sources.</summary>
    public static void Create2<T1, T2, TResult>(Lifetime lifetime, IProperty<T1> source1, IProperty<T2> source2, IProperty<TResult> target,
      Func<T1, T2, TResult> function)
    {
      void Update() => target.Value = function(source1.Value, source2.Value);
      Update();
      source1.Change.Advise(lifetime, args => Update());
      source2.Change.Advise(lifetime, args => Update());
    }

    public static void CreateCascading<TSource, TValue>(Lifetime lifetime, IProperty<TSource> source,
      Func<TSource, IProperty<TValue>> select, Func<Lifetime, IProperty<TValue>> fallback, IProperty<TValue> target)
      where TSource : class
    {
      var inner = new SequentialLifetimes(lifetime);
      source.Advise(lifetime, value =>
      {
        var innerLifetime = inner.Next();
        (value == null ? fallback(innerLifetime) : select(value)).FlowInto(innerLifetime, target);
      });
    }
  }
}
