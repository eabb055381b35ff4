/*
 * Immutable value pairing a source file path with an RdPdbRange; it is compared and hashed by both
 * fields and transferred as the path string followed by the range. The constructor rejects a null
 * path or range, so Equals, GetHashCode and Print use both without checks.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Serialization;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Client {
	public class RdFunctionRangeData : IPrintable, IEquatable<RdFunctionRangeData> {
		[NotNull]
		public String FilePath {get; private set;}

		[NotNull]
		public RdPdbRange Range {get; private set;}
		
		//constructor
		public RdFunctionRangeData(
			[NotNull] String filePath, 
			[NotNull] RdPdbRange range
		) {
			if (filePath == null) throw new ArgumentNullException("filePath");
			if (range == null) throw new ArgumentNullException("range");
			
			FilePath = filePath;
			Range = range;
		}
		
		public void Deconstruct([NotNull] out String filePath, [NotNull] out RdPdbRange range)
		{
			filePath = FilePath;
			range = Range;
		}
		
		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires the exact same runtime type, so an instance of a subclass never equals a
			// base-class instance, even with the same fields.
			return obj.GetType() == GetType() && Equals((RdFunctionRangeData)obj);
		}
		
		public bool Equals(RdFunctionRangeData other) {
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			
			// The path is compared with string ==, which is ordinal and case-sensitive, so "A.cs"
			// and "a.cs" differ. The range uses static Equals, which defers to RdPdbRange's own
			// equality.
			return FilePath == other.FilePath && Equals(Range, other.Range);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Folds the field hashes with factor 31. With path hash 2 and range hash 5, the
				// result is 0*31+2=2, then 2*31+5=67. unchecked lets large products wrap instead
				// of throwing.
				var hash = 0;
				hash = hash * 31 + (FilePath.GetHashCode());
				hash = hash * 31 + (Range.GetHashCode());
				return hash;
			}
		}
		
		public void Print(PrettyPrinter printer) {
			printer.Println("RdFunctionRangeData (");
			using (printer.IndentCookie()) {
				printer.Print("filePath = "); FilePath.PrintEx(printer); printer.Println();
				printer.Print("range = "); Range.PrintEx(printer); printer.Println();
			}
			printer.Print(")");
		}
		
		public override string ToString() {
			var printer = new SingleLinePrettyPrinter();
			Print(printer);
			return printer.ToString();
		}
		
		
		/// <summary>
		/// Reads the fields in the same order Write emits them: the path string first, then the
		/// range.
		/// </summary>
		public static CtxReadDelegate<RdFunctionRangeData> Read = (SerializationCtx ctx, UnsafeReader reader) =>
		{
			var filePath = reader.ReadString();
			var range = RdPdbRange.Read(ctx, reader);
			var _result = new RdFunctionRangeData(filePath, range);
			return _result;
		};
		
		public static CtxWriteDelegate<RdFunctionRangeData> Write = (SerializationCtx ctx, UnsafeWriter writer, RdFunctionRangeData value) =>
		{
			writer.Write(value.FilePath);
			RdPdbRange.Write(ctx, writer, value.Range);
		};
	}
}
