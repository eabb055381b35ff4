/*
 * Turns debuggee values into display presentations. The adaptor first converts a target value to a
 * local object, then GetValuePresentation picks a format by that object's runtime type. IntPtr is
 * shown as lowercase hex, chars as quoted escaped literals with their code, and float and double
 * with G9 and G17 under the invariant culture. Other values go through ToString, with an extra hex
 * form for integers when the session's integer format is hexadecimal.
 */
using System;
using System.Globalization;
using System.Text;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation.RuntimeInvocation;

namespace Mono.Debugging.Evaluation.Presentation
{
  [DebuggerSessionComponent(typeof(DebuggerType))]
  public class ValuePresenter<TContext, TType, TValue>
    : IValuePresenter<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    protected IObjectValueAdaptor<TContext, TType, TValue> Adapter { get; }


    public ValuePresenter(IObjectValueAdaptor<TContext, TType, TValue> adapter)
    {
      Adapter = adapter;
    }


    public string TargetValueToString(TContext ctx, TValue obj)
    {
      var val = Adapter.TargetObjectToObject(ctx, obj);
      // Yields null when the adaptor maps the target value to null.
      return val?.ToString();
    }


    public ValuePresentation TargetValueToPresentation(TContext ctx, TValue obj)
    {
      return GetValuePresentation(ctx, Adapter.TargetObjectToObject(ctx, obj));
    }


    public virtual ValuePresentation GetValuePresentation(EvaluationContext ctx, object obj)
    {
      // Null is handled before the switch, so no type pattern below ever sees it.
      if(obj == null)
        return ValuePresentation.Null;

      switch(obj)
      {
        case IntPtr val:
          // Goes through Int64, so 255 shows as "0xff" and -1 as "0xffffffffffffffff".
          return new SimpleValuePresentation("0x" + val.ToInt64().ToString("x"), StringPresentationKind.Numerical);

        case char val:
        {
          string str;
          // Both quote characters are handled before EscapeString, which would turn a double quote
          // into \" and leaves a single quote unescaped; 'A' gives "'A'" with the second form "65
          // 'A'".
          if(val == '\'')
            str = @"'\''";
          else if(val == '\"')
            str = @"'""'";
          else
            str = EscapeString("'" + val + "'");
          return new SimpleValuePresentation(str, (int)val + " " + str);
        }

        case string val:
          return new SimpleValuePresentation(val, StringPresentationKind.String);

        case bool val:
          return new SimpleValuePresentation(val ? "true" : "false", StringPresentationKind.Boolean);

        case decimal val:
          return new SimpleValuePresentation(val.ToString(CultureInfo.InvariantCulture), StringPresentationKind.Numerical);

        case float val:
          // G9 and G17 give round-trippable digits, so 0.1f shows as "0.100000001" rather than
          // "0.1".
          return new SimpleValuePresentation(val.ToString("G9", CultureInfo.InvariantCulture), StringPresentationKind.Numerical);

        case double val:
          return new SimpleValuePresentation(val.ToString("G17", CultureInfo.InvariantCulture), StringPresentationKind.Numerical);

        // An already-built presentation passes through unchanged.
        case SimpleValuePresentation val:
          return val;
      }

      // The hex form is added only when the option is set and the value is one of the eight
      // integer types in GetIntHexadecimalRepresentation; other types keep decimal only.
      if(ctx.Options.IntegerDisplayFormat == Client.DebuggerOptions.IntegerDisplayFormat.Hexadecimal)
      {
        string hex = GetIntHexadecimalRepresentation(obj);
        if(hex != null)
          return new SimpleValuePresentation(obj.ToString(), null, StringPresentationKind.Numerical, "0x" + hex);
      }
      return new SimpleValuePresentation(obj.ToString(), StringPresentationKind.Numerical);
    }


    private static string GetIntHexadecimalRepresentation(object obj)
    {
      switch (obj)
      {
        case sbyte val:
          // Negative values print in their own width's two's complement, so (sbyte)-1 gives "FF"
          // and (short)-1 gives "FFFF".
          return val.ToString("X", CultureInfo.InvariantCulture);

        case int val:
          return val.ToString("X", CultureInfo.InvariantCulture);

        case short val:
          return val.ToString("X", CultureInfo.InvariantCulture);

        case long val:
          return val.ToString("X", CultureInfo.InvariantCulture);

        case byte val:
          return val.ToString("X", CultureInfo.InvariantCulture);

        case uint val:
          return val.ToString("X", CultureInfo.InvariantCulture);

        case ushort val:
          return val.ToString("X", CultureInfo.InvariantCulture);

        case ulong val:
          return val.ToString("X", CultureInfo.InvariantCulture);

        default:
          return null;
      }
    }


    public static string EscapeString(string text)
    {
      var sb = new StringBuilder();

      for(int n = 0; n < text.Length; n++)
      {
        string val;

        var c = text[n];
        switch(c)
        {
          case '\"':
            val = "\\\"";
            break;

          case '\0':
            val = "\\0";
            break;

          case '\\':
            val = "\\\\";
            break;

          case '\a':
            val = "\\a";
            break;

          case '\b':
            val = "\\b";
            break;

          case '\f':
            val = "\\f";
            break;

          case '\v':
            val = "\\v";
            break;

          case '\n':
            val = "\\n";
            break;

          case '\r':
            val = "\\r";
            break;

          case '\t':
            val = "\\t";
            break;

          default:
            if (Char.GetUnicodeCategory(c) == UnicodeCategory.OtherNotAssigned)
            {
              sb.AppendFormat("\\u{0:x4}", (int)c);
              // continue skips the shared Append(val) below, because val is never assigned on
              // these paths.
              continue;
            }
            sb.Append(c);
            continue;
        }

        sb.Append(val);
      }

      return sb.ToString();
    }
  }
}
