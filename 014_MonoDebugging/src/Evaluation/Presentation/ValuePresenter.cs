/*
 * Turns debuggee values into display strings and ValuePresentation objects. The adapter first
 * converts a target value into a local object. GetValuePresentation then picks a format by that
 * object's runtime type: null, pointers, chars, strings, bools, decimal and floating-point values
 * each have a fixed form. Other values use ToString, with an optional hexadecimal hint for integer
 * types.
 */
using System;
using System.Globalization;
using System.Text;

using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Evaluation.Presentation {
   [ DebuggerSessionComponent(typeof(DebuggerType)) ]
  public class ValuePresenter<TContext, TType,TValue>:
    IValuePresenter<TContext,TType,TValue> where TContext : EvaluationContext
    where TType : class
    where TValue : class {

    protected IObjectValueAdaptor<TContext, TType, TValue> Adapter { get; }
    public ValuePresenter(IObjectValueAdaptor<TContext, TType, TValue> adapter) {
      this.Adapter = adapter;
    }

    /// <summary>
    /// Null from the adapter gives null; a ValuePresentation gives its DisplayValue, or its Value
    /// when DisplayValue is null; anything else gives its ToString.
    /// </summary>
    public string TargetValueToString(TContext ctx, TValue obj) {
      var o = Adapter.TargetObjectToObject(ctx,obj);
      if (o == null) { return null; }
      if (o is ValuePresentation) {
        return ((ValuePresentation)o).DisplayValue ?? ((ValuePresentation)o).Value;
      }
      return o.ToString();
    }

    public ValuePresentation TargetValueToPresentation(TContext ctx, TValue obj) {
      return GetValuePresentation(ctx, Adapter.TargetObjectToObject(ctx, obj));
    }

    /// <summary>
    /// The type tests run in order and the first match wins; the method is virtual, so a subclass
    /// can change formats.
    /// </summary>
    public virtual ValuePresentation GetValuePresentation(EvaluationContext ctx, object obj) {
      if (obj == null) {
        return new ValuePresentation("null", StringPresentationKind.Null);
      } else if (obj is IntPtr) {
        IntPtr p = (IntPtr)obj;
        // Lowercase hex of the 64-bit value, for example 255 becomes 0xff.
        return new ValuePresentation("0x" + p.ToInt64().ToString("x"), null, StringPresentationKind.Raw, null);
      } else if (obj is char) {
        var c = (char)obj;
        string res;
        // Quotes are escaped by hand. A single quote needs a backslash that EscapeString would not
        // add, and a double quote needs none inside a char literal, although EscapeString would
        // add one.
        if (c == '\'')
          res = "'\\''";
        else if (c == '"')
          res = "'\"'";
        else
          res = EscapeString("'" + c + "'");

        // The second text puts the character code first; for example, 'A' becomes 65 'A'.
        return new ValuePresentation(res, ((int)c) + " " + res);
      } else if (obj is string) {
        return new ValuePresentation((string)obj, StringPresentationKind.String);
      } else if (obj is bool) {
        return new ValuePresentation((bool)obj ? "true" : "false", null, StringPresentationKind.Raw, null);
      } else if (obj is decimal) {
        return new ValuePresentation(((decimal)obj).ToString(CultureInfo.InvariantCulture), null, StringPresentationKind.Raw, null);
      } else if (obj is float) {
        // G9 and G17 give enough digits to round-trip a float or a double; for example, 0.1f
        // prints as 0.100000001.
        return new ValuePresentation(((float)obj).ToString("G9", CultureInfo.InvariantCulture), null, StringPresentationKind.Raw, null);
      } else if (obj is double) {
        return new ValuePresentation(((double)obj).ToString("G17", CultureInfo.InvariantCulture), null, StringPresentationKind.Raw, null);
      } else if (obj is ValuePresentation) {
        return (ValuePresentation)obj;
      } else {
        // The hex hint is added only when the value is one of the eight integer types; any other
        // value gets plain ToString with no hint.
        if (ctx.Options.IntegerDisplayFormat == DebuggerOptions.IntegerDisplayFormat.Hexadecimal) {
          var hexRepresentation = GetIntHexadecimalRepresentation(obj);
          if (hexRepresentation != null)
            return new ValuePresentation(obj.ToString(), null, StringPresentationKind.Raw, "0x" + hexRepresentation);
        }
        return new ValuePresentation(obj.ToString(), null, StringPresentationKind.Raw, null);
      }
    }

    static string GetIntHexadecimalRepresentation(object obj) {
      switch (obj) {
        // Format X shows negative numbers as two's complement at the type's width; for example,
        // sbyte -1 gives FF and int -1 gives FFFFFFFF.
        case sbyte s: return s.ToString("X", CultureInfo.InvariantCulture);
        case int i: return i.ToString("X", CultureInfo.InvariantCulture);
        case short s: return s.ToString("X", CultureInfo.InvariantCulture);
        case long l: return l.ToString("X", CultureInfo.InvariantCulture);
        case byte b: return b.ToString("X", CultureInfo.InvariantCulture);
        case uint i: return i.ToString("X", CultureInfo.InvariantCulture);
        case ushort s: return s.ToString("X", CultureInfo.InvariantCulture);
        case ulong l: return l.ToString("X", CultureInfo.InvariantCulture);
      }
      return null;
    }

    public static string EscapeString(string text) {
      var res = new StringBuilder();
      for (int n = 0; n < text.Length; n++) {
        char c = text[n];
        switch (c) {
          case '"': res.Append("\\\""); break;
          case '\0': res.Append("\\0"); break;
          case '\\': res.Append("\\\\"); break;
          case '\a': res.Append("\\a"); break;
          case '\b': res.Append("\\b"); break;
          case '\f': res.Append("\\f"); break;
          case '\v': res.Append("\\v"); break;
          case '\n': res.Append("\\n"); break;
          case '\r': res.Append("\\r"); break;
          case '\t': res.Append("\\t"); break;
          default:
            if (char.GetUnicodeCategory(c) == UnicodeCategory.OtherNotAssigned)
              res.AppendFormat("\\u{0:x4}", (int)c);
            else
              res.Append(c);
            break;
        }
      }
      return res.ToString();
    }
  }
}
