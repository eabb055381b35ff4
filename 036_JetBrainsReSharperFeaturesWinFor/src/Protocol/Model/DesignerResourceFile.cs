/*
 * Carries one culture's .resx text between the IDE and the designer as an immutable value. The
 * constructor rejects nulls, and equality and hashing compare both strings by value. The static
 * Read and Write delegates put Culture and then FileText on the wire. Read must take the fields in
 * the order Write puts them, because the stream holds no field names.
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
  /// The .resx text of the form for one culture (an empty name is the invariant culture).
  /// </summary>
  public class DesignerResourceFile : IPrintable, IEquatable<DesignerResourceFile>
  {
    public DesignerResourceFile([NotNull] string culture, [NotNull] string fileText)
    {
      // Both checks run before any property is set, so an instance never holds a null; Read also
      // builds its result through this constructor.
      if (culture == null) throw new ArgumentNullException("culture");
      if (fileText == null) throw new ArgumentNullException("fileText");
      Culture = culture;
      FileText = fileText;
    }

    [NotNull] public string Culture { get; private set; }
    [NotNull] public string FileText { get; private set; }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // This is an exact type match, so an instance of a derived class never equals a base
      // instance, even with equal fields.
      if (obj.GetType() != GetType()) return false;
      return Equals((DesignerResourceFile) obj);
    }

    public bool Equals(DesignerResourceFile other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return Culture == other.Culture && FileText == other.FileText;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var result = 0;
        // The hash is hash(Culture) * 31 + hash(FileText), wrapping on overflow inside unchecked.
        // Equal objects get equal hashes because Equals compares the same two strings.
        result = result * 31 + Culture.GetHashCode();
        result = result * 31 + FileText.GetHashCode();
        return result;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("DesignerResourceFile (");
      using (printer.IndentCookie())
      {
        printer.Print("culture = "); Culture.PrintEx(printer); printer.Println();
        printer.Print("fileText = "); FileText.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }

    public static CtxReadDelegate<DesignerResourceFile> Read = (ctx, reader) =>
    {
      var culture = reader.ReadString();
      var fileText = reader.ReadString();
      return new DesignerResourceFile(culture, fileText);
    };

    public static CtxWriteDelegate<DesignerResourceFile> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Culture);
      writer.Write(value.FileText);
    };
  }
}
