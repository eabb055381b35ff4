/*
 * Pairs a FilePath with the name of a strongly typed class as one immutable value. Equality and
 * hashing defer to FilePath for the path, so two entries match only when the path text, the
 * relative flag and the type name all match. Read and Write nest FilePath's own delegates, writing
 * the path fields first and the type name after them. Any change to FilePath's wire layout
 * therefore changes this one too.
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
  /// A project resource file (.resx) and the strongly typed class generated for it.
  /// </summary>
  public class ProjectResourceFileInfo : IPrintable, IEquatable<ProjectResourceFileInfo>
  {
    public ProjectResourceFileInfo([NotNull] FilePath path, [NotNull] string strongTypeName)
    {
      if (path == null) throw new ArgumentNullException("path");
      if (strongTypeName == null) throw new ArgumentNullException("strongTypeName");
      Path = path;
      StrongTypeName = strongTypeName;
    }

    [NotNull] public FilePath Path { get; private set; }
    [NotNull] public string StrongTypeName { get; private set; }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((ProjectResourceFileInfo) obj);
    }

    public bool Equals(ProjectResourceFileInfo other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // The static object.Equals does its own null checks and then calls FilePath.Equals; the
      // constructor already keeps Path non-null.
      return Equals(Path, other.Path) && StrongTypeName == other.StrongTypeName;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var result = 0;
        // Path contributes its own FilePath hash, which already mixes the path text and the
        // relative flag.
        result = result * 31 + Path.GetHashCode();
        result = result * 31 + StrongTypeName.GetHashCode();
        return result;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("ProjectResourceFileInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("path = "); Path.PrintEx(printer); printer.Println();
        printer.Print("strongTypeName = "); StrongTypeName.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }

    public static CtxReadDelegate<ProjectResourceFileInfo> Read = (ctx, reader) =>
    {
      // FilePath.Read consumes exactly what FilePath.Write emits, a string and then a bool, which
      // leaves the reader at the type name.
      var path = FilePath.Read(ctx, reader);
      var strongTypeName = reader.ReadString();
      return new ProjectResourceFileInfo(path, strongTypeName);
    };

    public static CtxWriteDelegate<ProjectResourceFileInfo> Write = (ctx, writer, value) =>
    {
      FilePath.Write(ctx, writer, value.Path);
      writer.Write(value.StrongTypeName);
    };
  }
}
