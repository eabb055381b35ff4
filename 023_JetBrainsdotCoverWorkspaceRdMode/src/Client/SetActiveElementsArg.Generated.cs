/*
 * Carries a session id and an ordered list of element ids as one immutable Rd protocol value. The
 * constructor refuses nulls, and Read rebuilds values through it, so decoded values obey the same
 * rule. Equals compares the id array element by element, and GetHashCode mixes in ContentHashCode
 * of the array instead of its reference. Print writes each field on a labelled, indented line.
 * Write sends the session id string and then the element id array through a shared array
 * serializer, and Read must consume them in that order.
 */
using System.Linq;
using JetBrains.Collections;
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
    public class SetActiveElementsArg : JetBrains.Rd.Base.IPrintable, System.IEquatable<SetActiveElementsArg>
    {
        [JetBrains.Annotations.NotNull]
        public string SessionId { get; private set; }
        [JetBrains.Annotations.NotNull]
        public string[] ElementIds { get; private set; }
        /// <summary>
        /// The array is kept by reference, not copied. If the caller changes it afterwards,
        /// equality and hashing change too.
        /// </summary>
        public SetActiveElementsArg([JetBrains.Annotations.NotNull] string sessionId, [JetBrains.Annotations.NotNull] string[] elementIds)
        {
            if (sessionId == null) throw new System.ArgumentNullException("sessionId");
            if (elementIds == null) throw new System.ArgumentNullException("elementIds");
            SessionId = sessionId;
            ElementIds = elementIds;
        }
        /// <summary>
        /// Supports `var (sessionId, ids) = arg;` and hands back the stored array itself.
        /// </summary>
        public void Deconstruct([JetBrains.Annotations.NotNull] out string sessionId, [JetBrains.Annotations.NotNull] out string[] elementIds)
        {
            sessionId = this.SessionId;
            elementIds = this.ElementIds;
        }
        
        #region Equals
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type matching keeps a subclass from comparing equal to this type.
            if (obj.GetType() != GetType()) return false;
            return Equals((SetActiveElementsArg) obj);
        }
        
        public bool Equals(SetActiveElementsArg other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Element order matters. ["a","b"] and ["b","a"] are not equal, and an empty array
            // equals only another empty array.
            return SessionId == other.SessionId && ElementIds.SequenceEqual(other.ElementIds);
        }
        
        #endregion
        
        #region GetHashCode
        
        public override int GetHashCode()
        {
            unchecked
            {
                // The result is 31·h(sessionId) + ContentHashCode(ids), wrapping on overflow. For
                // parts 7 and 9, that gives 226.
                var hash = 0;
                hash = hash * 31 + SessionId.GetHashCode();
                hash = hash * 31 + ElementIds.ContentHashCode();
                return hash;
            }
        }
        #endregion
        
        #region IPrintable
        
        public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
        {
            printer.Println("SetActiveElementsArg (");
            // Only the field lines sit inside the indent scope. The closing parenthesis prints at
            // the outer level.
            using(printer.IndentCookie()){
                printer.Print("sessionId = "); SessionId.PrintEx(printer); printer.Println();
                printer.Print("elementIds = "); ElementIds.PrintEx(printer); printer.Println();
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
        /// Reads the session id first and then the array, mirroring Write.
        /// </summary>
        public static JetBrains.Rd.CtxReadDelegate<SetActiveElementsArg> Read = (ctx, reader) => 
        {
            var _sessionId = reader.ReadString();
            // ReadStringArray is declared below. It is looked up only when this lambda runs, after
            // static initialization.
            var _elementIds = ReadStringArray(ctx, reader);
            var _result = new SetActiveElementsArg(_sessionId, _elementIds);
            return _result;
        };
        
        public static JetBrains.Rd.CtxWriteDelegate<SetActiveElementsArg> Write = (ctx, writer, value) => 
        {
            writer.Write(value.SessionId);
            WriteStringArray(ctx, writer, value.ElementIds);
        };
        
        /// <summary>
        /// The array combinator applies the string reader once per element. Its writer partner must
        /// use the matching string writer.
        /// </summary>
        public static JetBrains.Rd.CtxReadDelegate<string[]> ReadStringArray = JetBrains.Rd.Impl.SerializersEx.Array(JetBrains.Rd.Impl.Serializers.ReadString);
        
        public static JetBrains.Rd.CtxWriteDelegate<string[]> WriteStringArray = JetBrains.Rd.Impl.SerializersEx.Array(JetBrains.Rd.Impl.Serializers.WriteString);
        #endregion
    }
}
