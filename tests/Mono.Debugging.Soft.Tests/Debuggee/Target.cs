using System;
using System.Runtime.CompilerServices;

// The program the soft debugger's tests debug, compiled by mcs with .mdb symbols. The tests find lines by the
// markers in the comments.
public static class Target
{
  public static int Main()
  {
    var calc = new Calc(10);
    var total = calc.Add(3, 4); // BREAK
    total = calc.Twice(total); // AFTER
    var computed = calc.Computed; // PROPERTY
    var generated = calc.Generated; // GENERATED
#line hidden
    total += computed + generated;
#line default
    Console.WriteLine(total); // SHOWN
    try
    {
      calc.Fail();
    }
    catch (InvalidOperationException)
    {
    }
    return total % 100;
  }
}

public class Calc
{
  public int offset;

  public Calc(int offset)
  {
    this.offset = offset;
  }

  public int Add(int a, int b)
  {
    return a + b + offset;
  }

  public int Twice(int x)
  {
    var doubled = x * 2; // TWICE
    return doubled;
  }

  public int Computed
  {
    get { return offset + 1; } // COMPUTED
  }

  public int Generated
  {
    [CompilerGenerated]
    get { return offset + 2; }
  }

  public string Pick(int value) { return "int"; }
  public string Pick(long value) { return "long"; }
  public string Pick(string value) { return "string"; }
  public string Pick(object value) { return "object"; }

  public void Fail()
  {
    throw new InvalidOperationException("no result"); // THROW
  }
}
