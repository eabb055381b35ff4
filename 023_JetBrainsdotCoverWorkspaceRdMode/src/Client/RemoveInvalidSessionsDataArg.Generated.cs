/*
 * Bundles a progress id with the session ids to keep into one immutable value that can travel over
 * the Rd protocol. The constructor rejects nulls, and Read builds its result through that
 * constructor, so decoded values follow the same rule. Equals, GetHashCode and Print each cover
 * both fields, and the array is compared element by element, so two arguments built from separate
 * arrays holding the same ids in the same order are equal. Read and Write must handle the fields
 * in the same order: the progress id string first, then the id array.
 */
using System.Linq;
using JetBrains.Collections;
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
    public class RemoveInvalidSessionsDataArg : JetBrains.Rd.Base.IPrintable, System.IEquatable<RemoveInvalidSessionsDataArg>
    {
        [JetBrains.Annotations.NotNull]
        public string ProgressId { get; private set; }
        [JetBrains.Annotations.NotNull]
        public string[] ValidSessionIds { get; private set; }
        public RemoveInvalidSessionsDataArg([JetBrains.Annotations.NotNull] string progressId, [JetBrains.Annotations.NotNull] string[] validSessionIds)
        {
            if (progressId == null) throw new System.ArgumentNullException("progressId");
            if (validSessionIds == null) throw new System.ArgumentNullException("validSessionIds");
            ProgressId = progressId;
            ValidSessionIds = validSessionIds;
        }
        /// <summary>
        /// Enables `var (progressId, ids) = arg;`. The caller receives the same array instance this
        /// object holds.
        /// </summary>
        public void Deconstruct([JetBrains.Annotations.NotNull] out string progressId, [JetBrains.Annotations.NotNull] out string[] validSessionIds)
        {
            progressId = this.ProgressId;
            validSessionIds = this.ValidSessionIds;
        }
        
        #region Equals
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type must match, so an instance of a subclass never equals a base
            // instance, even when its fields are the same.
            if (obj.GetType() != GetType()) return false;
            return Equals((RemoveInvalidSessionsDataArg) obj);
        }
        
        public bool Equals(RemoveInvalidSessionsDataArg other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // String `==` is an ordinal comparison. SequenceEqual checks the ids pairwise in
            // order, so the same ids in a different order make the two values unequal.
            return ProgressId == other.ProgressId && ValidSessionIds.SequenceEqual(other.ValidSessionIds);
        }
        
        #endregion
        
        #region GetHashCode
        
        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-add wrap on overflow instead of throwing.
            unchecked
            {
                // Starting at 0 and multiplying by 31 before each add gives 31·h(progressId) +
                // h(ids). For field hashes 2 and 5, that is 62 + 5 = 67.
                var hash = 0;
                hash = hash * 31 + ProgressId.GetHashCode();
                hash = hash * 31 + ValidSessionIds.ContentHashCode();
                return hash;
            }
        }
        #endregion
        
        #region IPrintable
        
        public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
        {
            printer.Println("RemoveInvalidSessionsDataArg (");
            // Disposing the cookie at the end of the using block ends the indent, so only the two
            // field lines are indented and the closing parenthesis goes back to the outer level.
            using(printer.IndentCookie()){
                printer.Print("progressId = "); ProgressId.PrintEx(printer); printer.Println();
                printer.Print("validSessionIds = "); ValidSessionIds.PrintEx(printer); printer.Println();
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
        /// Fields are read in exactly the order Write emits them. Because the result goes through
        /// the constructor, any null field is rejected there.
        /// </summary>
        public static JetBrains.Rd.CtxReadDelegate<RemoveInvalidSessionsDataArg> Read = (ctx, reader) => 
        {
            var _progressId = reader.ReadString();
            // ReadStringArray is declared further down. The lambda only looks it up when it runs,
            // which is after every static field has been initialized.
            var _validSessionIds = ReadStringArray(ctx, reader);
            var _result = new RemoveInvalidSessionsDataArg(_progressId, _validSessionIds);
            return _result;
        };
        
        public static JetBrains.Rd.CtxWriteDelegate<RemoveInvalidSessionsDataArg> Write = (ctx, writer, value) => 
        {
            writer.Write(value.ProgressId);
            WriteStringArray(ctx, writer, value.ValidSessionIds);
        };
        
        /// <summary>
        /// Wraps the single-string reader in the array combinator, which applies it to each
        /// element. It must stay paired with the matching element writer in WriteStringArray.
        /// </summary>
        public static JetBrains.Rd.CtxReadDelegate<string[]> ReadStringArray = JetBrains.Rd.Impl.SerializersEx.Array(JetBrains.Rd.Impl.Serializers.ReadString);
        
        public static JetBrains.Rd.CtxWriteDelegate<string[]> WriteStringArray = JetBrains.Rd.Impl.SerializersEx.Array(JetBrains.Rd.Impl.Serializers.WriteString);
        #endregion
    }
}
