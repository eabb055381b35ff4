/*
 * Pairs a raw snapshot group name with the ids of the test elements it stands for, sent over the
 * Rd wire as a string and then a string array. Read rebuilds through the constructor, which
 * rejects a null name or array. Equality compares the ids in order, so the same ids in another
 * order make a different value.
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
  /// <p>A group of a raw snapshot (the id a test runner reports) and the test elements it stands for.</p>
  /// </summary>
  public class RdRawSnapshotGroupInfo : IPrintable, IEquatable<RdRawSnapshotGroupInfo>
  {
    [NotNull] public string GroupName { get; private set; }
    /// <summary>
    /// Kept as the caller's array, not a copy. Duplicate ids are stored as given, and an empty
    /// array is allowed.
    /// </summary>
    [NotNull] public string[] ElementIds { get; private set; }
    
    public RdRawSnapshotGroupInfo([NotNull] string groupName, [NotNull] string[] elementIds)
    {
      if (groupName == null) throw new ArgumentNullException("groupName");
      if (elementIds == null) throw new ArgumentNullException("elementIds");
      GroupName = groupName;
      ElementIds = elementIds;
    }
    
    public void Deconstruct([NotNull] out string groupName, [NotNull] out string[] elementIds)
    {
      groupName = GroupName;
      elementIds = ElementIds;
    }
    
    public static CtxReadDelegate<RdRawSnapshotGroupInfo> Read = (ctx, reader) =>
    {
      var groupName = reader.ReadString();
      // Must come after the group name, since Write emits the name first; reading the array first
      // would misread both fields.
      var elementIds = ReadStringArray(ctx, reader);
      var _result = new RdRawSnapshotGroupInfo(groupName, elementIds);
      return _result;
    };
    public static CtxReadDelegate<string[]> ReadStringArray = SerializersEx.Array<string>(Serializers.ReadString);
    
    public static CtxWriteDelegate<RdRawSnapshotGroupInfo> Write = (ctx, writer, value) =>
    {
      writer.Write(value.GroupName);
      WriteStringArray(ctx, writer, value.ElementIds);
    };
    public static CtxWriteDelegate<string[]> WriteStringArray = SerializersEx.Array<string>(Serializers.WriteString);
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdRawSnapshotGroupInfo) obj);
    }
    
    public bool Equals(RdRawSnapshotGroupInfo other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // The && compares the names first, so the array is only walked when the names already match.
      return GroupName == other.GroupName && ElementIds.SequenceEqual(other.ElementIds);
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + GroupName.GetHashCode();
        // With name hash g and array content hash c, the result is g*31 + c, wrapping on overflow
        // under unchecked.
        hash = hash * 31 + ElementIds.ContentHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdRawSnapshotGroupInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("groupName = "); GroupName.PrintEx(printer); printer.Println();
        printer.Print("elementIds = "); ElementIds.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    /// <summary>
    /// Reuses Print with a SingleLinePrettyPrinter, so the multi-line form and the string form
    /// always list the same fields.
    /// </summary>
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
