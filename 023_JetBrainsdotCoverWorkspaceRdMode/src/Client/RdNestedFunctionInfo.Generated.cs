/*
 * Describes one lambda or local function step as an immutable Rd value: an optional short name, a
 * required signature and an index. Read and Write keep the order nullable string, string, int. The
 * short name uses the NullableClass string serializers so an absent name survives the round trip.
 * Equality, hashing and printing each handle the null short name without throwing.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  /// <summary>
  /// <p>A lambda or local function on the path from a member to the code: its name (local functions), signature and index among its siblings.</p>
  /// </summary>
  public class RdNestedFunctionInfo : IPrintable, IEquatable<RdNestedFunctionInfo>
  {
    /// <summary>
    /// Only this field may be null; the constructor checks the signature alone.
    /// </summary>
    [CanBeNull] public string ShortName { get; private set; }
    [NotNull] public string Signature { get; private set; }
    public int Index { get; private set; }
    
    public RdNestedFunctionInfo([CanBeNull] string shortName, [NotNull] string signature, int index)
    {
      if (signature == null) throw new ArgumentNullException("signature");
      ShortName = shortName;
      Signature = signature;
      Index = index;
    }
    
    public void Deconstruct([CanBeNull] out string shortName, [NotNull] out string signature, out int index)
    {
      shortName = ShortName;
      signature = Signature;
      index = Index;
    }
    
    public static CtxReadDelegate<RdNestedFunctionInfo> Read = (ctx, reader) =>
    {
      // ShortName goes through the nullable reader, unlike Signature, because the constructor
      // allows it to be null. The two reads must stay in this order to match Write.
      var shortName = ReadStringNullable(ctx, reader);
      var signature = reader.ReadString();
      var index = reader.ReadInt();
      var _result = new RdNestedFunctionInfo(shortName, signature, index);
      return _result;
    };
    /// <summary>
    /// Wraps Serializers.ReadString with NullableClass for the optional ShortName.
    /// WriteStringNullable below is its counterpart and must use the same wrapper.
    /// </summary>
    public static CtxReadDelegate<string> ReadStringNullable = SerializersEx.NullableClass<string>(Serializers.ReadString);
    
    public static CtxWriteDelegate<RdNestedFunctionInfo> Write = (ctx, writer, value) =>
    {
      WriteStringNullable(ctx, writer, value.ShortName);
      writer.Write(value.Signature);
      writer.Write(value.Index);
    };
    public static CtxWriteDelegate<string> WriteStringNullable = SerializersEx.NullableClass<string>(Serializers.WriteString);
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdNestedFunctionInfo) obj);
    }
    
    public bool Equals(RdNestedFunctionInfo other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // The static Equals treats two null short names as equal and a null name as unequal to any
      // string. The other two fields use plain comparison because they are never null.
      return Equals(ShortName, other.ShortName) && Signature == other.Signature && Index == other.Index;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // A null short name adds 0 before the signature and index are folded in, so it never calls
        // GetHashCode on null.
        hash = hash * 31 + (ShortName != null ? ShortName.GetHashCode() : 0);
        hash = hash * 31 + Signature.GetHashCode();
        hash = hash * 31 + Index;
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdNestedFunctionInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("shortName = "); ShortName.PrintEx(printer); printer.Println();
        printer.Print("signature = "); Signature.PrintEx(printer); printer.Println();
        printer.Print("index = "); Index.PrintEx(printer); printer.Println();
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
