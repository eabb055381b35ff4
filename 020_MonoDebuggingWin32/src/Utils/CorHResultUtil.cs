/*
 * Helpers for COM HRESULT codes. ThrowIfFailed turns a failing code into an exception built by the
 * caller's factory, with the system text for the code appended to a prefix, and IsOneOf tests
 * whether a code is in a set. The int overloads cast to HResults and defer to the HResults
 * versions.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Interop.WinApi;
using JetBrains.Util;

namespace Mono.Debugging.Win32.Utils
{
  public static class CorHResultUtil
  {
    public static void ThrowIfFailed(this HResults hr, string messagePrefix, Func<string, Exception> exceptionProvider)
    {
      ThrowIfFailed(hr, messagePrefix, string.Empty, exceptionProvider);
    }

    public static void ThrowIfFailed(this HResults hr, string messagePrefix, string defaultMessage, Func<string, Exception> exceptionProvider)
    {
      // Success codes return without building any message.
      if (HResultHelpers.FAILED(hr))
      {
        var message = GetMessageForHr(hr, defaultMessage);
        // With no text for the code, the prefix alone is the message; otherwise a prefix such as
        // "Attach failed" becomes "Attach failed: " followed by the text.
        if (message.IsNullOrEmpty())
          throw exceptionProvider(messagePrefix);
        else
          throw exceptionProvider(messagePrefix + ": " + message);
      }
    }

    public static void ThrowIfFailed(this int hr, string messagePrefix, Func<string, Exception> exceptionProvider)
    {
      ThrowIfFailed(hr, messagePrefix, string.Empty, exceptionProvider);
    }

    public static void ThrowIfFailed(this int hr, string messagePrefix, string defaultMessage, Func<string, Exception> exceptionProvider)
    {
      ThrowIfFailed((HResults)hr, messagePrefix, defaultMessage, exceptionProvider);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsOneOf(this HResults hr, params HResults[] candidates)
    {
      // Linear scan; an empty candidate list gives false.
      for (int i = 0; i < candidates.Length; i++)
      {
        if (candidates[i] == hr)
          return true;
      }

      return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsOneOfHResults(this int hr, params HResults[] candidates)
    {
      return IsOneOf((HResults)hr, candidates);
    }

    public static string GetMessageForHr(this HResults hr, string defaultMessage = "")
    {
      var message = HResultHelpers.GetFullMessageForHr(hr);
      // Everything from the marker " (Exception from " onward is cut, leaving only the description
      // part of the framework text.
      var p = message.IndexOf(" (Exception from ", StringComparison.Ordinal);
      if (p >= 0)
      {
        message = message.Substring(0, p);
      }

      return message;
    }
  }
}
