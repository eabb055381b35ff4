/*
 * Runs the program under debug: Add(3, 4) with an offset of 10 gives 17, Twice makes it 34, which
 * is printed, and then Fail always throws an exception that is caught and printed. The debugger
 * finds its breakpoint line by the "// breakpoint" text on the Add call.
 */
using System;

namespace SoftDebugger
{
  /// <summary>The small program the example debugs (this executable started with the argument "debuggee").</summary>
  public static class Debuggee
  {
    public static int Run()
    {
      var calc = new Calculator(10);
      var total = calc.Add(3, 4); // breakpoint
      total = calc.Twice(total);
      Console.WriteLine("total = " + total);
      try
      {
        calc.Fail();
      }
      catch (InvalidOperationException e)
      {
        Console.WriteLine("caught: " + e.Message);
      }
      return 0;
    }
  }

  public class Calculator
  {
    public int offset;

    public Calculator(int offset)
    {
      this.offset = offset;
    }

    public int Add(int a, int b)
    {
      return a + b + offset;
    }

    public int Twice(int x)
    {
      var doubled = x * 2;
      return doubled;
    }

    public void Fail()
    {
      throw new InvalidOperationException("no result");
    }
  }
}
