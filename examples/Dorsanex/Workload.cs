/*
 * Run makes a counter closure, a 1 MiB buffer, a string builder and an empty list. It then appends
 * 1000 formatted lines, which gives a known, repeatable pattern of allocations.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Dorsanex.Example
{
  /// <summary>
  /// The profiled program: the stream reports allocations made on these lines.
  /// </summary>
  public static class Workload
  {
    public static Func<int> CreateCounter(int start)
    {
      // The closure captures start; each call returns the current value and then increments it,
      // giving 0, 1, 2 for a start of 0.
      return () => start++;
    }

    public static byte[] LoadImage(int size)
    {
      return new byte[size];
    }

    public static string FormatLine(int index)
    {
      return string.Concat("line ", index.ToString());
    }

    public static List<string> ReadLines(int count)
    {
      // The list has room for count items but holds none, so the loop in Run appends nothing from
      // it.
      return new List<string>(count);
    }

    public static void Run()
    {
      var counter = CreateCounter(0);
      // 1 << 20 is 1,048,576 bytes.
      var image = LoadImage(1 << 20);
      var text = new StringBuilder();
      foreach (var line in ReadLines(16))
        text.Append(line);
      for (var i = 0; i < 1000; i++)
        text.Append(FormatLine(counter()));
      Console.WriteLine("workload: {0} bytes of image, {1} characters", image.Length, text.Length);
    }
  }
}
