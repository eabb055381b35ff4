// Stand-in for the maker's diagnostics library (JetBrains.Diagnostics.Assertion): checks that throw on failure.
using System;
using JetBrains.Annotations;

namespace JetBrains.Diagnostics
{
  public class AssertionException : Exception
  {
    public AssertionException(string message) : base(message)
    {
    }
  }

  public static class Assertion
  {
    [ContractAnnotation("condition:false => halt")]
    public static void Assert(bool condition, string message)
    {
      if (!condition) throw new AssertionException(message);
    }

    [ContractAnnotation("condition:false => halt")]
    public static void Assert(bool condition, string format, params object[] args)
    {
      if (!condition) throw new AssertionException(string.Format(format, args));
    }

    [ContractAnnotation("=> halt")]
    public static void Fail(string message) => throw new AssertionException(message);

    [ContractAnnotation("=> halt")]
    public static void Fail(string format, params object[] args) => throw new AssertionException(string.Format(format, args));

    [ContractAnnotation("value:null => halt")]
    public static void AssertNotNull(object value, string message)
    {
      if (value == null) throw new AssertionException(message);
    }

    [ContractAnnotation("value:null => halt")]
    public static T NotNull<T>(this T value, string message = null) where T : class
    {
      if (value == null) throw new AssertionException(message ?? "Value of type " + typeof(T).Name + " is null");
      return value;
    }

    public static T NotNull<T>(this T? value, string message = null) where T : struct
    {
      if (!value.HasValue) throw new AssertionException(message ?? "Value of type " + typeof(T).Name + " is null");
      return value.Value;
    }
  }
}
