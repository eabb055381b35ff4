/*
 * Holds an immutable solution folder node record (an optional parent id, an id and a name) and
 * lets it travel over the Rd protocol. Write sends parentId through a nullable string serializer,
 * then id and name as plain strings. Read takes them back in exactly that order and rebuilds the
 * object through the constructor, so the two delegates must always change together. Equality,
 * hashing and printing all cover the same three fields.
 */
namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  using System;
  using JetBrains.Annotations;
  using JetBrains.Collections;
  using JetBrains.Diagnostics;
  using JetBrains.Lifetimes;
  using JetBrains.Rd;
  using JetBrains.Rd.Base;
  using JetBrains.Rd.Calc;
  using JetBrains.Rd.Impl;
  using JetBrains.Rd.Tasks;
  using JetBrains.Rd.Util;
  using JetBrains.Serialization;
  using JetBrains.Threading;

  /// <summary>
  /// <p>Represents a solution folder node</p>
  /// </summary>
  public class RdSolutionFolderNode : IPrintable, IEquatable<RdSolutionFolderNode>
  {
    [CanBeNull]
    public string ParentId { get; private set; }
    [NotNull]
    public string Id { get; private set; }
    [NotNull]
    public string Name { get; private set; }
    
    /// <summary>
    /// Only parentId may be null; a null id or name throws ArgumentNullException here, and Read
    /// also builds its result through this constructor.
    /// </summary>
    public RdSolutionFolderNode([CanBeNull] string parentId, [NotNull] string id, [NotNull] string name)
    {
      if (id == null) throw new ArgumentNullException("id");
      if (name == null) throw new ArgumentNullException("name");
      
      ParentId = parentId;
      Id = id;
      Name = name;
    }
    /// <summary>
    /// Lets callers unpack the node with tuple syntax, for example var (parent, id, name) = node.
    /// </summary>
    public void Deconstruct([CanBeNull] out string parentId, [NotNull] out string id, [NotNull] out string name)
    {
      parentId = this.ParentId;
      id = this.Id;
      name = this.Name;
    }
    override public bool Equals(object obj)
    {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      // The exact runtime type comparison means an instance of a derived class never equals an
      // RdSolutionFolderNode, even when all its fields match.
      if (obj.GetType() != GetType()) return false;
      return Equals((RdSolutionFolderNode) obj);
    }
    
    public bool Equals(RdSolutionFolderNode other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // ParentId goes through static object.Equals so two null parents compare equal, while Id and
      // Name are known to be non-null and use string ==.
      return Equals(ParentId, other.ParentId) && Id == other.Id && Name == other.Name;
    }
    override public int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // Each field folds in as hash*31+fieldHash, and a null ParentId adds 0; unchecked lets the
        // multiplication wrap on overflow instead of throwing.
        hash = hash * 31 + (ParentId != null ? ParentId.GetHashCode() : 0);
        hash = hash * 31 + Id.GetHashCode();
        hash = hash * 31 + Name.GetHashCode();
        return hash;
      }
    }
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdSolutionFolderNode (");
      using (printer.IndentCookie())
      {
        printer.Print("parentId = "); ParentId.PrintEx(printer); printer.Println();
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
        printer.Print("name = "); Name.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    override public string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// The lambda looks up ReadStringNullable only when it is invoked, so it does not matter that
    /// the field is declared below it.
    /// </summary>
    public static CtxReadDelegate<RdSolutionFolderNode> Read = (ctx, reader) =>
    {
      string parentId = ReadStringNullable(ctx, reader);
      string id = reader.ReadString();
      string name = reader.ReadString();
      var res =  new RdSolutionFolderNode(parentId, id, name);
      return res;
    };
    public static CtxReadDelegate<string> ReadStringNullable = JetBrains.Rd.Impl.SerializersEx.NullableClass(JetBrains.Rd.Impl.Serializers.ReadString);
    public static CtxWriteDelegate<RdSolutionFolderNode> Write = (ctx, writer, value) =>
    {
      WriteStringNullable(ctx, writer, value.ParentId);
      writer.Write(value.Id);
      writer.Write(value.Name);
    };
    public static CtxWriteDelegate<string> WriteStringNullable = JetBrains.Rd.Impl.SerializersEx.NullableClass(JetBrains.Rd.Impl.Serializers.WriteString);
  }
}
