/*
 * Pairs a progress id with one session id in an immutable value that the Rd protocol can send and
 * rebuild. Both fields are required: the constructor throws on null, and Read creates its result
 * through that constructor. Equality and hashing use both strings, and Print lists them in
 * declaration order. Write emits the progress id before the session id, and Read must consume them
 * in that same order. Both fields are strings, so reading them swapped would raise no error; it
 * would simply exchange the two values.
 */
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
    public class RemoveSessionDataArg : JetBrains.Rd.Base.IPrintable, System.IEquatable<RemoveSessionDataArg>
    {
        [JetBrains.Annotations.NotNull]
        public string ProgressId { get; private set; }
        [JetBrains.Annotations.NotNull]
        public string SessionId { get; private set; }
        public RemoveSessionDataArg([JetBrains.Annotations.NotNull] string progressId, [JetBrains.Annotations.NotNull] string sessionId)
        {
            // These checks run for decoded values too, because Read calls this constructor.
            if (progressId == null) throw new System.ArgumentNullException("progressId");
            if (sessionId == null) throw new System.ArgumentNullException("sessionId");
            ProgressId = progressId;
            SessionId = sessionId;
        }
        /// <summary>
        /// Supports `var (progressId, sessionId) = arg;`.
        /// </summary>
        public void Deconstruct([JetBrains.Annotations.NotNull] out string progressId, [JetBrains.Annotations.NotNull] out string sessionId)
        {
            progressId = this.ProgressId;
            sessionId = this.SessionId;
        }
        
        #region Equals
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requiring the exact runtime type keeps subclass instances from comparing equal to
            // base instances.
            if (obj.GetType() != GetType()) return false;
            return Equals((RemoveSessionDataArg) obj);
        }
        
        public bool Equals(RemoveSessionDataArg other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The strings are compared ordinally and case-sensitively, so ids that differ only by
            // case are not equal.
            return ProgressId == other.ProgressId && SessionId == other.SessionId;
        }
        
        #endregion
        
        #region GetHashCode
        
        public override int GetHashCode()
        {
            unchecked
            {
                // The hash equals 31·h(progressId) + h(sessionId) with wraparound. For hashes 3
                // and 4, that gives 97.
                var hash = 0;
                hash = hash * 31 + ProgressId.GetHashCode();
                hash = hash * 31 + SessionId.GetHashCode();
                return hash;
            }
        }
        #endregion
        
        #region IPrintable
        
        public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
        {
            printer.Println("RemoveSessionDataArg (");
            // The indent applies only inside the using block, so the closing parenthesis is
            // printed at the outer level.
            using(printer.IndentCookie()){
                printer.Print("progressId = "); ProgressId.PrintEx(printer); printer.Println();
                printer.Print("sessionId = "); SessionId.PrintEx(printer); printer.Println();
            }
            printer.Print(")");
        }
        
        public override string ToString()
        {
            // A single-line printer renders the same Print output on one line, which suits log
            // messages.
            var printer = new JetBrains.Rd.Util.SingleLinePrettyPrinter();
            Print(printer);
            return printer.ToString();
        }
        #endregion
        
        #region Serializer
        
        /// <summary>
        /// The order must mirror Write: progress id first, then session id.
        /// </summary>
        public static JetBrains.Rd.CtxReadDelegate<RemoveSessionDataArg> Read = (ctx, reader) => 
        {
            var _progressId = reader.ReadString();
            var _sessionId = reader.ReadString();
            var _result = new RemoveSessionDataArg(_progressId, _sessionId);
            return _result;
        };
        
        /// <summary>
        /// Changing this order also requires changing Read, or the receiver will swap the two ids.
        /// </summary>
        public static JetBrains.Rd.CtxWriteDelegate<RemoveSessionDataArg> Write = (ctx, writer, value) => 
        {
            writer.Write(value.ProgressId);
            writer.Write(value.SessionId);
        };
        #endregion
    }
}
