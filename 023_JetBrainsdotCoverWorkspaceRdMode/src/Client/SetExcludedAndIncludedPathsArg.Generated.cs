/*
 * Carries two jagged lists of string sequences, excluded and included, in one immutable value for
 * the Rd protocol. Each inner array is one path, stored as a sequence of strings. The constructor
 * rejects null for either outer array, and Read builds its result through that constructor. Write
 * emits the excluded list before the included list using a nested array serializer, and Read must
 * consume them in the same order. Both fields have the same type, so reversing the order would
 * raise no error; it would just exchange excluded and included.
 */
using System.Linq;
using JetBrains.Collections;
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
    public class SetExcludedAndIncludedPathsArg : JetBrains.Rd.Base.IPrintable, System.IEquatable<SetExcludedAndIncludedPathsArg>
    {
        /// <summary>
        /// Each element is an inner array of strings. The constructor keeps the outer array as
        /// passed, without copying it.
        /// </summary>
        [JetBrains.Annotations.NotNull]
        public string[][] ExcludedPaths { get; private set; }
        [JetBrains.Annotations.NotNull]
        public string[][] IncludedPaths { get; private set; }
        /// <summary>
        /// Only the outer arrays are checked for null here. The inner arrays are not inspected.
        /// </summary>
        public SetExcludedAndIncludedPathsArg([JetBrains.Annotations.NotNull] string[][] excludedPaths, [JetBrains.Annotations.NotNull] string[][] includedPaths)
        {
            if (excludedPaths == null) throw new System.ArgumentNullException("excludedPaths");
            if (includedPaths == null) throw new System.ArgumentNullException("includedPaths");
            ExcludedPaths = excludedPaths;
            IncludedPaths = includedPaths;
        }
        /// <summary>
        /// Enables `var (excluded, included) = arg;`, handing out the stored outer arrays.
        /// </summary>
        public void Deconstruct([JetBrains.Annotations.NotNull] out string[][] excludedPaths, [JetBrains.Annotations.NotNull] out string[][] includedPaths)
        {
            excludedPaths = this.ExcludedPaths;
            includedPaths = this.IncludedPaths;
        }
        
        #region Equals
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact runtime type match is required before the typed comparison runs.
            if (obj.GetType() != GetType()) return false;
            return Equals((SetExcludedAndIncludedPathsArg) obj);
        }
        
        public bool Equals(SetExcludedAndIncludedPathsArg other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The included list is compared only when the excluded lists already match, because &&
            // short-circuits.
            return ExcludedPaths.SequenceEqual(other.ExcludedPaths) && IncludedPaths.SequenceEqual(other.IncludedPaths);
        }
        
        #endregion
        
        #region GetHashCode
        
        public override int GetHashCode()
        {
            unchecked
            {
                // The result is 31·ContentHashCode(excluded) + ContentHashCode(included), wrapping
                // on overflow. For parts 2 and 3, that gives 65.
                var hash = 0;
                hash = hash * 31 + ExcludedPaths.ContentHashCode();
                hash = hash * 31 + IncludedPaths.ContentHashCode();
                return hash;
            }
        }
        #endregion
        
        #region IPrintable
        
        public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
        {
            printer.Println("SetExcludedAndIncludedPathsArg (");
            // The indent covers only the two field lines, and PrintEx renders each nested array.
            using(printer.IndentCookie()){
                printer.Print("excludedPaths = "); ExcludedPaths.PrintEx(printer); printer.Println();
                printer.Print("includedPaths = "); IncludedPaths.PrintEx(printer); printer.Println();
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
        /// Excluded paths are read first and included paths second, mirroring Write. The
        /// constructor then rejects a null outer array.
        /// </summary>
        public static JetBrains.Rd.CtxReadDelegate<SetExcludedAndIncludedPathsArg> Read = (ctx, reader) => 
        {
            // ReadStringArrayArray is defined below. This lambda resolves it only when invoked,
            // after static fields are set.
            var _excludedPaths = ReadStringArrayArray(ctx, reader);
            var _includedPaths = ReadStringArrayArray(ctx, reader);
            var _result = new SetExcludedAndIncludedPathsArg(_excludedPaths, _includedPaths);
            return _result;
        };
        
        public static JetBrains.Rd.CtxWriteDelegate<SetExcludedAndIncludedPathsArg> Write = (ctx, writer, value) => 
        {
            // Keep this order in step with Read, or excluded and included will be swapped on the
            // receiving side.
            WriteStringArrayArray(ctx, writer, value.ExcludedPaths);
            WriteStringArrayArray(ctx, writer, value.IncludedPaths);
        };
        
        /// <summary>
        /// The combinator is nested twice. The inner layer reads each path's strings, and the outer
        /// layer repeats that for every path. For example, [["a","b"],["c"]] is read as two inner
        /// arrays.
        /// </summary>
        public static JetBrains.Rd.CtxReadDelegate<string[][]> ReadStringArrayArray = JetBrains.Rd.Impl.SerializersEx.Array(JetBrains.Rd.Impl.SerializersEx.Array(JetBrains.Rd.Impl.Serializers.ReadString));
        
        /// <summary>
        /// Mirrors the reader's nesting exactly. If the two layers differ, the receiver misreads
        /// the stream.
        /// </summary>
        public static JetBrains.Rd.CtxWriteDelegate<string[][]> WriteStringArrayArray = JetBrains.Rd.Impl.SerializersEx.Array(JetBrains.Rd.Impl.SerializersEx.Array(JetBrains.Rd.Impl.Serializers.WriteString));
        #endregion
    }
}
