/*
 * Carries an index file name, a final-attempt flag and a progress id as an immutable message that
 * the Rd protocol can send between processes. The static Write and Read delegates define its wire
 * form: they write and read the fields in one fixed order. Read goes through the constructor, so
 * decoded values get the same null checks as values built in code. Equality and hashing compare
 * all three fields by value. Print supplies both the multi-line text and the single-line text that
 * ToString returns.
 */
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  public class OpenOrCreateCumulativeSnapshotArg : JetBrains.Rd.Base.IPrintable, System.IEquatable<OpenOrCreateCumulativeSnapshotArg>
  {
    [JetBrains.Annotations.NotNull]
    public string IndexFileName { get; private set; }
    public bool IsFinalAttempt { get; private set; }
    [JetBrains.Annotations.NotNull]
    public string ProgressId { get; private set; }
    
    /// <summary>
    /// Null strings are rejected up front, so no later member has to check the properties for null.
    /// The setters are private, so the values never change after construction.
    /// </summary>
    public OpenOrCreateCumulativeSnapshotArg([JetBrains.Annotations.NotNull] string indexFileName, bool isFinalAttempt, [JetBrains.Annotations.NotNull] string progressId)
    {
      if (indexFileName == null) throw new System.ArgumentNullException("indexFileName");
      if (progressId == null) throw new System.ArgumentNullException("progressId");
      
      IndexFileName = indexFileName;
      IsFinalAttempt = isFinalAttempt;
      ProgressId = progressId;
    }
    
    /// <summary>
    /// Lets callers write var (file, isFinal, progress) = arg; the out parameters come in the same
    /// order as the constructor's parameters.
    /// </summary>
    public void Deconstruct([JetBrains.Annotations.NotNull] out string indexFileName, out bool isFinalAttempt, [JetBrains.Annotations.NotNull] out string progressId)
    {
      indexFileName = IndexFileName;
      isFinalAttempt = IsFinalAttempt;
      progressId = ProgressId;
    }
    
    public static JetBrains.Rd.CtxReadDelegate<OpenOrCreateCumulativeSnapshotArg> Read = (ctx, reader) =>
    {
      var indexFileName = reader.ReadString();
      var isFinalAttempt = reader.ReadBool();
      var progressId = reader.ReadString();
      var openRawSnapshotArg = new OpenOrCreateCumulativeSnapshotArg(indexFileName, isFinalAttempt, progressId);
      return openRawSnapshotArg;
    };
    
    /// <summary>
    /// The order here must match Read exactly: string, bool, string. Swapping any two writes would
    /// make the other side decode the wrong bytes into the wrong fields.
    /// </summary>
    public static JetBrains.Rd.CtxWriteDelegate<OpenOrCreateCumulativeSnapshotArg> Write = (ctx, writer, value) =>
    {
      writer.Write(value.IndexFileName);
      writer.Write(value.IsFinalAttempt);
      writer.Write(value.ProgressId);
    };
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((OpenOrCreateCumulativeSnapshotArg) obj);
    }
    
    public bool Equals(OpenOrCreateCumulativeSnapshotArg other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return IndexFileName == other.IndexFileName && IsFinalAttempt == other.IsFinalAttempt && ProgressId == other.ProgressId;
    }
    
    /// <summary>
    /// Folds the fields as ((0*31 + a)*31 + b)*31 + c, which is a*961 + b*31 + c, with overflow
    /// wrapping silently. With IsFinalAttempt true (its hash is 1), the middle term adds 31.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + IndexFileName.GetHashCode();
        hash = hash * 31 + IsFinalAttempt.GetHashCode();
        hash = hash * 31 + ProgressId.GetHashCode();
        return hash;
      }
    }
    
    public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
    {
      printer.Println("OpenOrCreateCumulativeSnapshotArg (");
      using (printer.IndentCookie())
      {
        printer.Print("indexFileName = "); IndexFileName.PrintEx(printer); printer.Println();
        printer.Print("isFinalAttempt = "); IsFinalAttempt.PrintEx(printer); printer.Println();
        printer.Print("progressId = "); ProgressId.PrintEx(printer); printer.Println();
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
