/*
 * Carries the three inputs for opening or creating a cumulative snapshot across an Rd protocol
 * connection as one immutable value: an index file name, a final-attempt flag and a progress id.
 * The static Read and Write delegates fix the wire layout as string, bool, string, and each must
 * follow the other's order. Equals and GetHashCode compare all three fields by value. ToString
 * renders through Print.
 */
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  public class OpenOrCreateCumulativeSnapshotArg : JetBrains.Rd.Base.IPrintable, System.IEquatable<OpenOrCreateCumulativeSnapshotArg>
  {
    #region Fields
    [JetBrains.Annotations.NotNull] public string IndexFileName {get; private set;}
    public bool IsFinalAttempt {get; private set;}
    [JetBrains.Annotations.NotNull] public string ProgressId {get; private set;}
    #endregion
    
    #region Constructor
    public OpenOrCreateCumulativeSnapshotArg(
      [JetBrains.Annotations.NotNull] string indexFileName,
      bool isFinalAttempt,
      [JetBrains.Annotations.NotNull] string progressId
    )
    {
      // Both strings are required; the bool needs no check. A null arriving from a caller or from
      // Read stops construction here with ArgumentNullException.
      if (indexFileName == null) throw new System.ArgumentNullException("indexFileName");
      if (progressId == null) throw new System.ArgumentNullException("progressId");
      
      IndexFileName = indexFileName;
      IsFinalAttempt = isFinalAttempt;
      ProgressId = progressId;
    }
    #endregion
    
    #region Deconstruct
    /// <summary>
    /// Supports positional unpacking, e.g. var (file, isFinal, progress) = arg; values come out in
    /// constructor order.
    /// </summary>
    public void Deconstruct([JetBrains.Annotations.NotNull] out string indexFileName, out bool isFinalAttempt, [JetBrains.Annotations.NotNull] out string progressId)
    {
      indexFileName = IndexFileName;
      isFinalAttempt = IsFinalAttempt;
      progressId = ProgressId;
    }
    #endregion
    
    #region Serialization.Read
    public static JetBrains.Rd.CtxReadDelegate<JetBrains.dotCover.Workspace.RdModel.Client.OpenOrCreateCumulativeSnapshotArg> Read = (ctx, reader) =>
    {
      // Fields are read in exactly the order Write emits them. Reordering one side alone would
      // shift every later field on the wire.
      var indexFileName = reader.ReadString();
      var isFinalAttempt = reader.ReadBool();
      var progressId = reader.ReadString();
      var _result = new JetBrains.dotCover.Workspace.RdModel.Client.OpenOrCreateCumulativeSnapshotArg(indexFileName, isFinalAttempt, progressId);
      return _result;
    };
    #endregion
    
    #region Serialization.Write
    public static JetBrains.Rd.CtxWriteDelegate<JetBrains.dotCover.Workspace.RdModel.Client.OpenOrCreateCumulativeSnapshotArg> Write = (ctx, writer, value) =>
    {
      writer.Write(value.IndexFileName);
      writer.Write(value.IsFinalAttempt);
      writer.Write(value.ProgressId);
    };
    #endregion
    
    
    #region Equals
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Requires an exact type match, so an instance of a derived class never equals a base
      // instance, even with identical fields.
      if (obj.GetType() != GetType()) return false;
      return Equals((OpenOrCreateCumulativeSnapshotArg) obj);
    }
    
    public bool Equals(OpenOrCreateCumulativeSnapshotArg other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      
      return IndexFileName == other.IndexFileName
        && IsFinalAttempt == other.IsFinalAttempt
        && ProgressId == other.ProgressId;
    }
    #endregion
    
    #region Hash code
    public override int GetHashCode()
    {
      // Folds the fields in declaration order. With hash codes a, b and c the result is (a*31 +
      // b)*31 + c, where a true flag contributes 1 and false contributes 0.
      int hash = 0;
      hash = hash * 31 + IndexFileName.GetHashCode();
      hash = hash * 31 + IsFinalAttempt.GetHashCode();
      hash = hash * 31 + ProgressId.GetHashCode();
      return hash;
    }
    #endregion
    
    #region ToString
    
    public override string ToString()
    {
      // Reuses Print's layout, so ToString and printed output list the fields the same way.
      var printer = new JetBrains.Rd.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    #endregion
    
    #region IPrintable
    
    public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
    {
      printer.Println("OpenOrCreateCumulativeSnapshotArg (");
      using (printer.IndentCookie())
      {
        printer.Print("indexFileName = ");IndexFileName.PrintEx(printer);printer.Println();
        printer.Print("isFinalAttempt = ");IsFinalAttempt.PrintEx(printer);printer.Println();
        printer.Print("progressId = ");ProgressId.PrintEx(printer);printer.Println();
      }
      printer.Print(")");
    }
    #endregion
  }
}
