/*
 * Represents one project in the workspace tree as a nullable parent id, an id, a name and the
 * names of its output assemblies, carried over the Rd wire in that order. The parent id travels
 * through a wrapper that keeps null, and the assembly names go through an array serializer over
 * plain strings. Read rebuilds through the constructor, which rejects a null id, name or array.
 * Equality compares the array element by element, so nodes decoded from separate messages compare
 * by content.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  /// <summary>
  /// <p>Immutable data structure that represents a project node in the workspace tree: its folder, id, name and output assemblies.</p>
  /// </summary>
  public class RdProjectNode : IPrintable, IEquatable<RdProjectNode>
  {
    /// <summary>
    /// Null for a node without a parent. Nothing here checks that a non-null value matches the Id
    /// of another node.
    /// </summary>
    [CanBeNull] public string ParentId { get; private set; }
    [NotNull] public string Id { get; private set; }
    [NotNull] public string Name { get; private set; }
    /// <summary>
    /// The constructor stores the caller's array itself, so writing into that array afterwards
    /// changes this node's Equals, GetHashCode and printed form. An empty array is allowed.
    /// </summary>
    [NotNull] public string[] AssemblyNames { get; private set; }
    
    public RdProjectNode([CanBeNull] string parentId, [NotNull] string id, [NotNull] string name, [NotNull] string[] assemblyNames)
    {
      if (id == null) throw new ArgumentNullException("id");
      if (name == null) throw new ArgumentNullException("name");
      if (assemblyNames == null) throw new ArgumentNullException("assemblyNames");
      ParentId = parentId;
      Id = id;
      Name = name;
      AssemblyNames = assemblyNames;
    }
    
    public void Deconstruct([CanBeNull] out string parentId, [NotNull] out string id, [NotNull] out string name, [NotNull] out string[] assemblyNames)
    {
      parentId = ParentId;
      id = Id;
      name = Name;
      assemblyNames = AssemblyNames;
    }
    
    public static CtxReadDelegate<RdProjectNode> Read = (ctx, reader) =>
    {
      var parentId = ReadStringNullable(ctx, reader);
      var id = reader.ReadString();
      var name = reader.ReadString();
      var assemblyNames = ReadStringArray(ctx, reader);
      var _result = new RdProjectNode(parentId, id, name, assemblyNames);
      return _result;
    };
    public static CtxReadDelegate<string> ReadStringNullable = SerializersEx.NullableClass<string>(Serializers.ReadString);
    /// <summary>
    /// The elements go through plain ReadString, unlike ParentId, which uses the null wrapper;
    /// WriteStringArray must use the matching element writer.
    /// </summary>
    public static CtxReadDelegate<string[]> ReadStringArray = SerializersEx.Array<string>(Serializers.ReadString);
    
    public static CtxWriteDelegate<RdProjectNode> Write = (ctx, writer, value) =>
    {
      WriteStringNullable(ctx, writer, value.ParentId);
      writer.Write(value.Id);
      writer.Write(value.Name);
      WriteStringArray(ctx, writer, value.AssemblyNames);
    };
    public static CtxWriteDelegate<string> WriteStringNullable = SerializersEx.NullableClass<string>(Serializers.WriteString);
    public static CtxWriteDelegate<string[]> WriteStringArray = SerializersEx.Array<string>(Serializers.WriteString);
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdProjectNode) obj);
    }
    
    public bool Equals(RdProjectNode other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // SequenceEqual is order-sensitive, so the same assemblies listed in another order make two
      // nodes unequal. The && checks cheaper fields first and walks the array last.
      return Equals(ParentId, other.ParentId) && Id == other.Id && Name == other.Name && AssemblyNames.SequenceEqual(other.AssemblyNames);
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // Null ParentId adds 0. Example: a root node with id hash i, name hash n and array content
        // hash c gives (i*31 + n)*31 + c.
        hash = hash * 31 + (ParentId != null ? ParentId.GetHashCode() : 0);
        hash = hash * 31 + Id.GetHashCode();
        hash = hash * 31 + Name.GetHashCode();
        // The array contributes through ContentHashCode, matching the element-wise comparison in
        // Equals rather than array identity.
        hash = hash * 31 + AssemblyNames.ContentHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdProjectNode (");
      using (printer.IndentCookie())
      {
        printer.Print("parentId = "); ParentId.PrintEx(printer); printer.Println();
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
        printer.Print("name = "); Name.PrintEx(printer); printer.Println();
        printer.Print("assemblyNames = "); AssemblyNames.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
