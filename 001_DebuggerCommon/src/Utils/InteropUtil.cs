/*
 * Fills caller-supplied buffers in a size-query style, reporting how much room a full copy needs.
 */
using System;
using System.Collections.Generic;

namespace Debugger.Common.Utils
{
  public static class InteropUtil
  {
    public static void FlowTo<TSource, TDest>(
      this IReadOnlyCollection<TSource> source,
      TDest[] destArray,
      int bufferLength,
      out int count,
      Func<TSource, TDest> mapper)
    {
      var i = 0;
      foreach (var sequencePoint in source)
      {
        if (i >= bufferLength)
          break;
        destArray[i++] = mapper(sequencePoint);
      }

      // With bufferLength 0 nothing is copied and count reports source.Count, so a caller can size
      // the array; otherwise count is the number written, capped at bufferLength.
      count = bufferLength == 0 ? source.Count : i;
    }

    public static int StringToBuffer(string str, int bufferLength, out int count, char[] buffer)
    {
      // The size includes a trailing null character, so "abc" needs 4. A null buffer returns 0
      // with that size. A buffer that is too small returns the negative value 0x80004005 with
      // count reset to 0.
      count = str.Length + 1;
      if (buffer == null)
        return 0;
      if (count > bufferLength)
      {
        count = 0;
        return unchecked((int) 0x80004005);
      }
      str.CopyTo(0, buffer, 0, str.Length);
      buffer[str.Length] = '\0';
      return 0;
    }
  }
}
