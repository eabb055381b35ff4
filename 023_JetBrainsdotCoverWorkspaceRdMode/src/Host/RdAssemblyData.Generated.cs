/*
 * Pairs a long metadata index with a presentable name as a small immutable Rd value. Write sends
 * the long and then the string, and Read takes them back in that order through the constructor,
 * which rejects a null name. Equality and hashing use both fields. Print and ToString render them
 * for diagnostics.
 */
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  public class RdAssemblyData : JetBrains.Rd.Base.IPrintable, System.IEquatable<RdAssemblyData>
  {
    public long MetadataIndex { get; private set; }
    [JetBrains.Annotations.NotNull]
    public string PresentableName { get; private set; }
    
    /// <summary>
    /// Only the name is checked; any long value is accepted as the index, including zero and
    /// negative values.
    /// </summary>
    public RdAssemblyData(long metadataIndex, [JetBrains.Annotations.NotNull] string presentableName)
    {
      if (presentableName == null) throw new System.ArgumentNullException("presentableName");
      
      MetadataIndex = metadataIndex;
      PresentableName = presentableName;
    }
    
    public void Deconstruct(out long metadataIndex, [JetBrains.Annotations.NotNull] out string presentableName)
    {
      metadataIndex = MetadataIndex;
      presentableName = PresentableName;
    }
    
    public static JetBrains.Rd.CtxReadDelegate<RdAssemblyData> Read = (ctx, reader) =>
    {
      var metadataIndex = reader.ReadLong();
      var presentableName = reader.ReadString();
      var rdAssemblyData = new RdAssemblyData(metadataIndex, presentableName);
      return rdAssemblyData;
    };
    
    public static JetBrains.Rd.CtxWriteDelegate<RdAssemblyData> Write = (ctx, writer, value) =>
    {
      writer.Write(value.MetadataIndex);
      writer.Write(value.PresentableName);
    };
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdAssemblyData) obj);
    }
    
    public bool Equals(RdAssemblyData other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Both fields must match, so the same index paired with a different name counts as a
      // different value.
      return MetadataIndex == other.MetadataIndex && PresentableName == other.PresentableName;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // long.GetHashCode XORs the low and high 32 bits, so index 5 hashes to 5. After the next
        // step the result is 5*31 + the name's hash, which is 155 + the name's hash.
        hash = hash * 31 + MetadataIndex.GetHashCode();
        hash = hash * 31 + PresentableName.GetHashCode();
        return hash;
      }
    }
    
    public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
    {
      printer.Println("RdAssemblyData (");
      using (printer.IndentCookie())
      {
        printer.Print("metadataIndex = "); MetadataIndex.PrintEx(printer); printer.Println();
        printer.Print("presentableName = "); PresentableName.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new JetBrains.Rd.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
