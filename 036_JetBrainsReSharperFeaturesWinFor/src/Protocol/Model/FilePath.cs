/*
 * Represents a path plus a flag that says whether it is relative, as an immutable value that other
 * protocol models embed and serialize through its Read and Write. Two FilePaths are equal only
 * when both the string and the flag match. The string comparison is ordinal, so differences in
 * case or separators make them unequal.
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
  /// A path the IDE and the designer pass each other; a relative one is relative to the project folder.
  /// </summary>
  public class FilePath : IPrintable, IEquatable<FilePath>
  {
    public FilePath([NotNull] string path, bool isRelative)
    {
      if (path == null) throw new ArgumentNullException("path");
      Path = path;
      IsRelative = isRelative;
    }

    [NotNull] public string Path { get; private set; }
    public bool IsRelative { get; private set; }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((FilePath) obj);
    }

    public bool Equals(FilePath other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // No normalization happens here, so "a/b" and "A/b" are different paths. The same text with
      // different IsRelative values is also unequal.
      return Path == other.Path && IsRelative == other.IsRelative;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var result = 0;
        result = result * 31 + Path.GetHashCode();
        // bool.GetHashCode gives 1 for true and 0 for false, so the relative and absolute forms of
        // one path hash exactly 1 apart.
        result = result * 31 + IsRelative.GetHashCode();
        return result;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("FilePath (");
      using (printer.IndentCookie())
      {
        printer.Print("path = "); Path.PrintEx(printer); printer.Println();
        printer.Print("isRelative = "); IsRelative.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }

    public static CtxReadDelegate<FilePath> Read = (ctx, reader) =>
    {
      var path = reader.ReadString();
      var isRelative = reader.ReadBool();
      return new FilePath(path, isRelative);
    };

    public static CtxWriteDelegate<FilePath> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Path);
      writer.Write(value.IsRelative);
    };
  }
}
