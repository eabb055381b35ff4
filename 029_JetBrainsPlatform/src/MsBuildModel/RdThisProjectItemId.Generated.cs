/*
 * Identifies a project item by its unevaluated include string together with an item type held by
 * the base class, and encodes, compares and prints that pair. The wire form is the include string
 * followed by the item type, and Read rebuilds the object from those two strings in that order.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Util;

namespace JetBrains.Platform.MsBuildModel {
	public class RdThisProjectItemId : RdProjectItemId {
		public string UnevaluatedInclude {get; private set;}
		
		public RdThisProjectItemId(
			string unevaluatedInclude,
			string itemType
		) : base(
			itemType
		)
		{
			// Only the include is checked here; the item type goes straight to the base
			// constructor.
			if (unevaluatedInclude == null) throw new ArgumentNullException("unevaluatedInclude");
			
			UnevaluatedInclude = unevaluatedInclude;
		}
		
		
		public static CtxReadDelegate<RdThisProjectItemId> Read = (ctx, reader) => 
		{
			var unevaluatedInclude = reader.ReadString();
			var itemType = reader.ReadString();
			return new RdThisProjectItemId(unevaluatedInclude, itemType);
		};
		
		
		public static CtxWriteDelegate<RdThisProjectItemId> Write = (ctx, writer, value) => 
		{
			writer.Write(value.UnevaluatedInclude);
			writer.Write(value.ItemType);
		};
		
		
		public bool Equals(RdThisProjectItemId other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			
			// Both strings must match exactly, using the ordinal string == operator.
			return	UnevaluatedInclude == other.UnevaluatedInclude &&
				ItemType == other.ItemType;
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// A base RdProjectItemId with the same type never equals this, since the runtime types
			// must match.
			return obj.GetType() == GetType() && Equals((RdThisProjectItemId)obj);
		}
		
		public override int GetHashCode()
		{
			unchecked
			{
				var hash = 0;
				hash = hash * 31 + UnevaluatedInclude.GetHashCode();
				// An include hash of 2 and a type hash of 5 give 2*31+5 = 67.
				hash = hash * 31 + ItemType.GetHashCode();
				return hash;
			}
		}
		
		public void Print(PrettyPrinter printer)
		{
			printer.Println("RdThisProjectItemId (");
			using (printer.IndentCookie())
			{
				printer.Print("unevaluatedInclude = "); UnevaluatedInclude.PrintEx(printer); printer.Println();
				printer.Print("itemType = "); ItemType.PrintEx(printer); printer.Println();
			}
			printer.Print(")");
		}
		
		public override string ToString()
		{
			var printer = new SingleLinePrettyPrinter();
			Print(printer);
			return printer.ToString();
		}
	}
}
