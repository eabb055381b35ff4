/*
 * Pairs a long metadata index with a presentable name as an immutable value sent over Rd. The wire
 * layout is a long followed by a string, and Read rebuilds the object through the constructor so
 * the name's null check also guards incoming data. Equality, hashing and printing all cover both
 * fields.
 */
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  public class RdAssemblyData : JetBrains.Rd.Base.IPrintable, System.IEquatable<RdAssemblyData>
  {
    #region Fields
    public long MetadataIndex {get; private set;}
    [JetBrains.Annotations.NotNull] public string PresentableName {get; private set;}
    #endregion
    
    #region Constructor
    public RdAssemblyData(
      long metadataIndex,
      [JetBrains.Annotations.NotNull] string presentableName
    )
    {
      // Only the name is checked. The index may be any long, including zero or a negative value.
      if (presentableName == null) throw new System.ArgumentNullException("presentableName");
      
      MetadataIndex = metadataIndex;
      PresentableName = presentableName;
    }
    #endregion
    
    #region Deconstruct
    public void Deconstruct(out long metadataIndex, [JetBrains.Annotations.NotNull] out string presentableName)
    {
      metadataIndex = MetadataIndex;
      presentableName = PresentableName;
    }
    #endregion
    
    #region Serialization.Read
    public static JetBrains.Rd.CtxReadDelegate<JetBrains.dotCover.Workspace.RdModel.Client.RdAssemblyData> Read = (ctx, reader) =>
    {
      // The long is read first, matching Write. Swapping the order would misalign both values.
      var metadataIndex = reader.ReadLong();
      var presentableName = reader.ReadString();
      var _result = new JetBrains.dotCover.Workspace.RdModel.Client.RdAssemblyData(metadataIndex, presentableName);
      return _result;
    };
    #endregion
    
    #region Serialization.Write
    public static JetBrains.Rd.CtxWriteDelegate<JetBrains.dotCover.Workspace.RdModel.Client.RdAssemblyData> Write = (ctx, writer, value) =>
    {
      writer.Write(value.MetadataIndex);
      writer.Write(value.PresentableName);
    };
    #endregion
    
    
    #region Equals
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdAssemblyData) obj);
    }
    
    public bool Equals(RdAssemblyData other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      
      // Both fields must match, and the name comparison is ordinal and case-sensitive.
      return MetadataIndex == other.MetadataIndex
        && PresentableName == other.PresentableName;
    }
    #endregion
    
    #region Hash code
    public override int GetHashCode()
    {
      int hash = 0;
      // Example: long.GetHashCode XORs the high and low 32 bits, so index 5 hashes to 5. The name
      // then adds to give 5*31 + nameHash = 155 + nameHash.
      hash = hash * 31 + MetadataIndex.GetHashCode();
      hash = hash * 31 + PresentableName.GetHashCode();
      return hash;
    }
    #endregion
    
    #region ToString
    
    public override string ToString()
    {
      var printer = new JetBrains.Rd.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    #endregion
    
    #region IPrintable
    
    /// <summary>
    /// Prints the class name, then one indented name = value line per field, then a closing
    /// parenthesis.
    /// </summary>
    public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
    {
      printer.Println("RdAssemblyData (");
      using (printer.IndentCookie())
      {
        printer.Print("metadataIndex = ");MetadataIndex.PrintEx(printer);printer.Println();
        printer.Print("presentableName = ");PresentableName.PrintEx(printer);printer.Println();
      }
      printer.Print(")");
    }
    #endregion
  }
}
