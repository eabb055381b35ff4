/*
 * Carries one text message and its severity across an Rd protocol connection as an immutable
 * value. Equality, hashing and printing all use the same two fields. The static Read and Write
 * delegates fix the wire layout: the message string comes first, then the severity as an int.
 * Changing the order on one side without the other makes peers misread every following value.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Base;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.UnityService.RdModel.Client
{
  /// <summary>
  /// A message of the profiler that collects coverage in the editor.
  /// </summary>
  public class AlertEvent : IPrintable, IEquatable<AlertEvent>
  {
    [NotNull] public string Message {get; private set;}
    public AlertEventSeverity Severity {get; private set;}

    public AlertEvent([NotNull] string message, AlertEventSeverity severity)
    {
      // Read also builds through this constructor, so deserialized values are held to the same
      // non-null Message that Equals and GetHashCode rely on.
      if (message == null) throw new ArgumentNullException("message");
      Message = message;
      Severity = severity;
    }

    public override bool Equals(object obj) => obj is AlertEvent other && Equals(other);

    public bool Equals(AlertEvent other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return Message == other.Message && Severity == other.Severity;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // The hash starts at 0, so after this step it equals the message hash; the next step gives
        // messageHash * 31 + 1 for Warn or + 0 for Info. unchecked lets the multiplication wrap
        // rather than throw.
        hash = hash * 31 + Message.GetHashCode();
        hash = hash * 31 + (int) Severity;
        return hash;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("AlertEvent (");
      using (printer.IndentCookie())
      {
        printer.Print("message = "); Message.PrintEx(printer); printer.Println();
        printer.Print("severity = "); Severity.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }

    public static CtxReadDelegate<AlertEvent> Read = (ctx, reader) =>
    {
      var message = reader.ReadString();
      // The severity travels as its underlying int. Reordering or inserting enum members therefore
      // changes the meaning of values a peer sends. An int with no matching member is still cast
      // without error.
      var severity = (AlertEventSeverity) reader.ReadInt();
      return new AlertEvent(message, severity);
    };

    public static CtxWriteDelegate<AlertEvent> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Message);
      writer.Write((int) value.Severity);
    };
  }
}
