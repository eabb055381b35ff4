/*
 * Immutable solution-folder node that can be compared, printed and sent over an Rd protocol. The
 * constructor rejects a null id or name but accepts a null parent id. Equality and hashing cover
 * all three strings. The static Read and Write delegates move the strings in one fixed order,
 * parent id first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Rd.Util;
using JetBrains.Serialization;
using JetBrains.Threading;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  /// <summary>
  /// Immutable data structure that represents solution folder node in the workspace tree
  /// </summary>
  public class RdSolutionFolderNode : IPrintable, IEquatable<RdSolutionFolderNode>
  {
    [CanBeNull]
    public string ParentId { get; private set; }
    [NotNull]
    public string Id { get; private set; }
    [NotNull]
    public string Name { get; private set; }
    
    public RdSolutionFolderNode([CanBeNull] string parentId, [NotNull] string id, [NotNull] string name)
    {
      // Only id and name are guarded; a null parent id is accepted and later written through the
      // nullable string serializer.
      if (id == null) throw new ArgumentNullException(nameof(id));
      if (name == null) throw new ArgumentNullException(nameof(name));
      
      ParentId = parentId;
      Id = id;
      Name = name;
    }
    public void Deconstruct([CanBeNull] out string parentId, [NotNull] out string id, [NotNull] out string name)
    {
      parentId = ParentId;
      id = Id;
      name = Name;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // The exact type check means an instance of a subclass never equals a base instance, even
      // when the fields match.
      if (obj.GetType() != GetType()) return false;
      return Equals((RdSolutionFolderNode) obj);
    }

    public bool Equals(RdSolutionFolderNode other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // The static object.Equals call lets two null parent ids compare equal without dereferencing
      // either.
      return Equals(ParentId, other.ParentId) && Id == other.Id && Name == other.Name;
    }
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // The hash folds each field as hash * 31 + fieldHash, with a null parent id adding 0, so
        // nodes that are equal get the same hash.
        hash = hash * 31 + (ParentId != null ? ParentId.GetHashCode() : 0);
        hash = hash * 31 + Id.GetHashCode();
        hash = hash * 31 + Name.GetHashCode();
        return hash;
      }
    }
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdSolutionFolderNode (");
      // Disposing the cookie restores the previous indentation before the closing parenthesis is
      // printed.
      using (printer.IndentCookie())
      {
        printer.Print("parentId = "); ParentId.PrintEx(printer); printer.Println();
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
        printer.Print("name = "); Name.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    public static CtxReadDelegate<RdSolutionFolderNode> Read = (ctx, reader) =>
    {
      // Fields are read in the same order Write emits them: parent id, id, name. Reordering only
      // one side would misalign the stream.
      var parentId = ReadStringNullable(ctx, reader);
      var id = reader.ReadString();
      var name = reader.ReadString();
      var res = new RdSolutionFolderNode(parentId, id, name);
      return res;
    };
    
    /// <summary>
    /// Wraps the plain string reader so that a null written by WriteStringNullable is read back as
    /// null.
    /// </summary>
    public static CtxReadDelegate<string> ReadStringNullable = Serializers.ReadString.NullableClass();

    public static CtxWriteDelegate<RdSolutionFolderNode> Write = (ctx, writer, value) =>
    {
      WriteStringNullable(ctx, writer, value.ParentId);
      writer.Write(value.Id);
      writer.Write(value.Name);
    };
    
    public static CtxWriteDelegate<string> WriteStringNullable = Serializers.WriteString.NullableClass();
  }
}
