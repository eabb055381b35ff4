/*
 * Carries an error from the designer to the IDE as a message, a details text and an
 * ExceptionPresentation value, without holding a live exception object. The type is a plain value,
 * not a System.Exception, so it can't be thrown. Equality needs all three fields to match, and the
 * hash mixes both strings with the enum's integer value. On the wire the enum travels as an int
 * after the two strings, and Read casts it back.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model
{
  /// <summary>
  /// An error of the designer, shown by the IDE in the given presentation.
  /// </summary>
  public class ExternalException : IPrintable, IEquatable<ExternalException>
  {
    public ExternalException([NotNull] string message, [NotNull] string details, ExceptionPresentation presentation)
    {
      if (message == null) throw new ArgumentNullException("message");
      if (details == null) throw new ArgumentNullException("details");
      Message = message;
      Details = details;
      Presentation = presentation;
    }

    [NotNull] public string Message { get; private set; }
    [NotNull] public string Details { get; private set; }
    public ExceptionPresentation Presentation { get; private set; }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((ExternalException) obj);
    }

    public bool Equals(ExternalException other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return Message == other.Message && Details == other.Details && Presentation == other.Presentation;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var result = 0;
        result = result * 31 + Message.GetHashCode();
        result = result * 31 + Details.GetHashCode();
        // The result is (hash(Message) * 31 + hash(Details)) * 31 + (int) Presentation, with
        // wraparound allowed by unchecked.
        result = result * 31 + (int) Presentation;
        return result;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("ExternalException (");
      using (printer.IndentCookie())
      {
        printer.Print("message = "); Message.PrintEx(printer); printer.Println();
        printer.Print("details = "); Details.PrintEx(printer); printer.Println();
        printer.Print("presentation = "); Presentation.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }

    public static CtxReadDelegate<ExternalException> Read = (ctx, reader) =>
    {
      var message = reader.ReadString();
      var details = reader.ReadString();
      // C# enum casts accept any int, so a number with no named member is kept as that raw value.
      // Sender and receiver must number the members the same way.
      var presentation = (ExceptionPresentation) reader.ReadInt();
      return new ExternalException(message, details, presentation);
    };

    public static CtxWriteDelegate<ExternalException> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Message);
      writer.Write(value.Details);
      // Written as an int to match the ReadInt in Read.
      writer.Write((int) value.Presentation);
    };
  }
}
