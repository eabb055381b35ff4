/*
 * Describes a handler method as a name and an ordered list of parameter type names, in the same
 * immutable value form as the other protocol models. Equality compares the name and then the
 * parameter list element by element, and order matters: (object, EventArgs) differs from
 * (EventArgs, object). Write puts the name first and then the string array through
 * WriteStringArray, and Read mirrors that order.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model
{
  /// <summary>
  /// A handler method of the form's code: its name and the full names of its parameter types.
  /// </summary>
  public class EventHandlerInfo : IPrintable, IEquatable<EventHandlerInfo>
  {
    public EventHandlerInfo([NotNull] string name, [NotNull] string[] parameterTypes)
    {
      if (name == null) throw new ArgumentNullException("name");
      // The array is stored by reference, not copied, so a caller that changes it afterwards also
      // changes this handler's parameters.
      if (parameterTypes == null) throw new ArgumentNullException("parameterTypes");
      Name = name;
      ParameterTypes = parameterTypes;
    }

    [NotNull] public string Name { get; private set; }
    [NotNull] public string[] ParameterTypes { get; private set; }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((EventHandlerInfo) obj);
    }

    public bool Equals(EventHandlerInfo other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return Name == other.Name && (ParameterTypes == other.ParameterTypes || ParameterTypes != null && other.ParameterTypes != null && ParameterTypes.SequenceEqual(other.ParameterTypes));
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var result = 0;
        result = result * 31 + Name.GetHashCode();
        // As with the other models, the array contributes only its length. A handler Foo with 2
        // parameters hashes to hash("Foo") * 31 + 2, the same value for any two-parameter Foo.
        result = result * 31 + (ParameterTypes == null ? 0 : ParameterTypes.Length);
        return result;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("EventHandlerInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("name = "); Name.PrintEx(printer); printer.Println();
        printer.Print("parameterTypes = "); ParameterTypes.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }

    public static CtxReadDelegate<EventHandlerInfo> Read = (ctx, reader) =>
    {
      var name = reader.ReadString();
      var parameterTypes = ReadStringArray(ctx, reader);
      return new EventHandlerInfo(name, parameterTypes);
    };

    public static CtxWriteDelegate<EventHandlerInfo> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Name);
      WriteStringArray(ctx, writer, value.ParameterTypes);
    };

    /// <summary>
    /// String-array delegates composed from the library's string serializers; Read and Write above
    /// depend on them.
    /// </summary>
    public static CtxReadDelegate<string[]> ReadStringArray = SerializersEx.Array(Serializers.ReadString);
    public static CtxWriteDelegate<string[]> WriteStringArray = SerializersEx.Array(Serializers.WriteString);
  }
}
