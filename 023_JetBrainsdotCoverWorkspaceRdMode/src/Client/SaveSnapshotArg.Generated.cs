/*
 * Holds a target file name and a progress id in an immutable value that the Rd protocol can
 * serialize. The constructor throws on either null, and Read passes decoded strings through it.
 * Equals and GetHashCode combine both strings ordinally, and Print shows them as labelled lines.
 * Unlike its sibling argument types, this one puts the file name before the progress id. Read and
 * Write must keep that order, because a swap between two string fields would not fail but would
 * silently mix the values up.
 */
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
    public class SaveSnapshotArg : JetBrains.Rd.Base.IPrintable, System.IEquatable<SaveSnapshotArg>
    {
        [JetBrains.Annotations.NotNull]
        public string TargetFileName { get; private set; }
        [JetBrains.Annotations.NotNull]
        public string ProgressId { get; private set; }
        /// <summary>
        /// Parameter order matches the field order used on the wire. Read depends on this order
        /// when it calls the constructor.
        /// </summary>
        public SaveSnapshotArg([JetBrains.Annotations.NotNull] string targetFileName, [JetBrains.Annotations.NotNull] string progressId)
        {
            if (targetFileName == null) throw new System.ArgumentNullException("targetFileName");
            if (progressId == null) throw new System.ArgumentNullException("progressId");
            TargetFileName = targetFileName;
            ProgressId = progressId;
        }
        /// <summary>
        /// Allows `var (file, progressId) = arg;`, with the file name coming out first.
        /// </summary>
        public void Deconstruct([JetBrains.Annotations.NotNull] out string targetFileName, [JetBrains.Annotations.NotNull] out string progressId)
        {
            targetFileName = this.TargetFileName;
            progressId = this.ProgressId;
        }
        
        #region Equals
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check, not `is`, so subclass instances never count as equal.
            if (obj.GetType() != GetType()) return false;
            return Equals((SaveSnapshotArg) obj);
        }
        
        public bool Equals(SaveSnapshotArg other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Plain ordinal string equality. Paths that differ only in case or separator style are
            // treated as different.
            return TargetFileName == other.TargetFileName && ProgressId == other.ProgressId;
        }
        
        #endregion
        
        #region GetHashCode
        
        public override int GetHashCode()
        {
            unchecked
            {
                // Yields 31·h(targetFileName) + h(progressId) with wraparound. For hashes 10 and
                // 1, that is 311.
                var hash = 0;
                hash = hash * 31 + TargetFileName.GetHashCode();
                hash = hash * 31 + ProgressId.GetHashCode();
                return hash;
            }
        }
        #endregion
        
        #region IPrintable
        
        public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
        {
            printer.Println("SaveSnapshotArg (");
            // Indentation ends with the using block, so ")" aligns with the opening line.
            using(printer.IndentCookie()){
                printer.Print("targetFileName = "); TargetFileName.PrintEx(printer); printer.Println();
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
        #endregion
        
        #region Serializer
        
        /// <summary>
        /// The file name is read first, matching Write. The constructor then rejects any null
        /// value.
        /// </summary>
        public static JetBrains.Rd.CtxReadDelegate<SaveSnapshotArg> Read = (ctx, reader) => 
        {
            var _targetFileName = reader.ReadString();
            var _progressId = reader.ReadString();
            var _result = new SaveSnapshotArg(_targetFileName, _progressId);
            return _result;
        };
        
        /// <summary>
        /// This must stay in step with Read. Both fields are strings, so a mismatch would not be
        /// detected.
        /// </summary>
        public static JetBrains.Rd.CtxWriteDelegate<SaveSnapshotArg> Write = (ctx, writer, value) => 
        {
            writer.Write(value.TargetFileName);
            writer.Write(value.ProgressId);
        };
        #endregion
    }
}
