/*
 * Wraps a single required project item id as a payload that can be encoded, decoded, compared by
 * value and printed. Read and Write simply delegate to RdProjectItemId's own serializers, so its
 * wire form is exactly that of the id.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Util;

namespace JetBrains.Platform.MsBuildModel {
	public class RdRemoveItemContext : IPrintable, IEquatable<RdRemoveItemContext> {
		public RdProjectItemId ItemId {get; private set;}
		
		public RdRemoveItemContext(
			RdProjectItemId itemId
		)
		{
			// The id is required, so every instance holds a non-null ItemId.
			if (itemId == null) throw new ArgumentNullException("itemId");
			
			ItemId = itemId;
		}
		
		
		public static CtxReadDelegate<RdRemoveItemContext> Read = (ctx, reader) => 
		{
			var itemId = RdProjectItemId.Read(ctx, reader);
			return new RdRemoveItemContext(itemId);
		};
		
		
		public static CtxWriteDelegate<RdRemoveItemContext> Write = (ctx, writer, value) => 
		{
			RdProjectItemId.Write(ctx, writer, value.ItemId);
		};
		
		
		public bool Equals(RdRemoveItemContext other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			
			return	Equals(ItemId, other.ItemId);
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// An exact runtime type match is required before the typed Equals runs.
			return obj.GetType() == GetType() && Equals((RdRemoveItemContext)obj);
		}
		
		public override int GetHashCode()
		{
			unchecked
			{
				// With one field the result is 0*31 + ItemId.GetHashCode(), which is the id's own
				// hash.
				var hash = 0;
				hash = hash * 31 + ItemId.GetHashCode();
				return hash;
			}
		}
		
		public void Print(PrettyPrinter printer)
		{
			printer.Println("RdRemoveItemContext (");
			using (printer.IndentCookie())
			{
				printer.Print("itemId = "); ItemId.PrintEx(printer); printer.Println();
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
