/*
 * Describes one request to place a source file into a resource file under an id, together with the
 * resource's type name, as four required fields. Two of the fields are FilePaths, so equality,
 * hashing, printing and the wire format all nest FilePath's own logic. The wire order is resource
 * file, id, source file, type name, alternating a nested FilePath with a string. Read must consume
 * the fields in exactly that order.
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
  /// An image file the designer asks the IDE to add to a project resource file under the given id.
  /// </summary>
  public class ProjectResourceItem : IPrintable, IEquatable<ProjectResourceItem>
  {
    public ProjectResourceItem([NotNull] FilePath resourceFile, [NotNull] string id, [NotNull] FilePath sourceFile, [NotNull] string typeName)
    {
      if (resourceFile == null) throw new ArgumentNullException("resourceFile");
      if (id == null) throw new ArgumentNullException("id");
      if (sourceFile == null) throw new ArgumentNullException("sourceFile");
      // All four fields are required. The checks run in parameter order, so the exception names
      // the first null argument.
      if (typeName == null) throw new ArgumentNullException("typeName");
      ResourceFile = resourceFile;
      Id = id;
      SourceFile = sourceFile;
      TypeName = typeName;
    }

    [NotNull] public FilePath ResourceFile { get; private set; }
    [NotNull] public string Id { get; private set; }
    [NotNull] public FilePath SourceFile { get; private set; }
    [NotNull] public string TypeName { get; private set; }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((ProjectResourceItem) obj);
    }

    public bool Equals(ProjectResourceItem other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // ResourceFile and SourceFile compare by FilePath value. An item that points at the relative
      // form of a file is therefore a different item from one that points at its absolute form.
      return Equals(ResourceFile, other.ResourceFile) && Id == other.Id && Equals(SourceFile, other.SourceFile) && TypeName == other.TypeName;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var result = 0;
        result = result * 31 + ResourceFile.GetHashCode();
        result = result * 31 + Id.GetHashCode();
        result = result * 31 + SourceFile.GetHashCode();
        // The four hashes fold left to right: ((h(ResourceFile) * 31 + h(Id)) * 31 +
        // h(SourceFile)) * 31 + h(TypeName), wrapping on overflow.
        result = result * 31 + TypeName.GetHashCode();
        return result;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("ProjectResourceItem (");
      using (printer.IndentCookie())
      {
        printer.Print("resourceFile = "); ResourceFile.PrintEx(printer); printer.Println();
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
        printer.Print("sourceFile = "); SourceFile.PrintEx(printer); printer.Println();
        printer.Print("typeName = "); TypeName.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }

    public static CtxReadDelegate<ProjectResourceItem> Read = (ctx, reader) =>
    {
      // The two FilePath reads bracket the id (FilePath, string, FilePath, string), mirroring
      // Write below.
      var resourceFile = FilePath.Read(ctx, reader);
      var id = reader.ReadString();
      var sourceFile = FilePath.Read(ctx, reader);
      var typeName = reader.ReadString();
      return new ProjectResourceItem(resourceFile, id, sourceFile, typeName);
    };

    public static CtxWriteDelegate<ProjectResourceItem> Write = (ctx, writer, value) =>
    {
      FilePath.Write(ctx, writer, value.ResourceFile);
      writer.Write(value.Id);
      FilePath.Write(ctx, writer, value.SourceFile);
      writer.Write(value.TypeName);
    };
  }
}
