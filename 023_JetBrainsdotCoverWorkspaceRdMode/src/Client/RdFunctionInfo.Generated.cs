/*
 * Identifies one function of a snapshot by assembly index, metadata token and name, as an
 * immutable Rd value. Read and Write use the fixed field order long, int, string. Equals,
 * GetHashCode and Print all cover the same three fields, so a new field must be added to each of
 * them and to both serializers.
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
  /// <p>A function of a snapshot: its assembly (metadata index), token and name.</p>
  /// </summary>
  public class RdFunctionInfo : IPrintable, IEquatable<RdFunctionInfo>
  {
    public long MetadataIndex { get; private set; }
    public int Token { get; private set; }
    [NotNull] public string Name { get; private set; }
    
    /// <summary>
    /// Only the name is checked for null. The index and token accept any value, including 0 and
    /// negatives.
    /// </summary>
    public RdFunctionInfo(long metadataIndex, int token, [NotNull] string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      MetadataIndex = metadataIndex;
      Token = token;
      Name = name;
    }
    
    public void Deconstruct(out long metadataIndex, out int token, [NotNull] out string name)
    {
      metadataIndex = MetadataIndex;
      token = Token;
      name = Name;
    }
    
    public static CtxReadDelegate<RdFunctionInfo> Read = (ctx, reader) =>
    {
      // This order must match Write below, or the long would be read from the token's and name's
      // bytes.
      var metadataIndex = reader.ReadLong();
      var token = reader.ReadInt();
      var name = reader.ReadString();
      var _result = new RdFunctionInfo(metadataIndex, token, name);
      return _result;
    };
    
    public static CtxWriteDelegate<RdFunctionInfo> Write = (ctx, writer, value) =>
    {
      writer.Write(value.MetadataIndex);
      writer.Write(value.Token);
      writer.Write(value.Name);
    };
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdFunctionInfo) obj);
    }
    
    public bool Equals(RdFunctionInfo other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // The string == operator compares ordinally, so names differing only in case are different
      // functions.
      return MetadataIndex == other.MetadataIndex && Token == other.Token && Name == other.Name;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // Example: index 1, token 5 and name N give 0*31 + 1 = 1, then 1*31 + 5 = 36, then 36*31 +
        // hash(N) = 1116 + hash(N). Large values wrap under unchecked.
        hash = hash * 31 + MetadataIndex.GetHashCode();
        hash = hash * 31 + Token;
        hash = hash * 31 + Name.GetHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdFunctionInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("metadataIndex = "); MetadataIndex.PrintEx(printer); printer.Println();
        printer.Print("token = "); Token.PrintEx(printer); printer.Println();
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
  }
}
