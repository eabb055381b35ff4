/*
 * Bundles a project item id with an item type and an unevaluated include string, all three
 * required, as a payload that can be encoded, decoded, compared and printed. The id is encoded
 * first through RdProjectItemId's own serializers, then the type and the include as plain strings,
 * and Read consumes them in that order. Equality and hashing cover all three fields.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Util;

namespace JetBrains.Platform.MsBuildModel {
	public class RdUpdateItemContext : IPrintable, IEquatable<RdUpdateItemContext> {
		public RdProjectItemId ItemId {get; private set;}
		
		public string ItemType {get; private set;}
		
		public string UnevaluatedInclude {get; private set;}
		
		public RdUpdateItemContext(
			RdProjectItemId itemId,
			string itemType,
			string unevaluatedInclude
		)
		{
			// Each argument is checked before any property is set, so a failed call yields no
			// object.
			if (itemId == null) throw new ArgumentNullException("itemId");
			if (itemType == null) throw new ArgumentNullException("itemType");
			if (unevaluatedInclude == null) throw new ArgumentNullException("unevaluatedInclude");
			
			ItemId = itemId;
			ItemType = itemType;
			UnevaluatedInclude = unevaluatedInclude;
		}
		
		
		public static CtxReadDelegate<RdUpdateItemContext> Read = (ctx, reader) => 
		{
			var itemId = RdProjectItemId.Read(ctx, reader);
			var itemType = reader.ReadString();
			var unevaluatedInclude = reader.ReadString();
			return new RdUpdateItemContext(itemId, itemType, unevaluatedInclude);
		};
		
		
		public static CtxWriteDelegate<RdUpdateItemContext> Write = (ctx, writer, value) => 
		{
			RdProjectItemId.Write(ctx, writer, value.ItemId);
			writer.Write(value.ItemType);
			writer.Write(value.UnevaluatedInclude);
		};
		
		
		public bool Equals(RdUpdateItemContext other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			
			// The id is compared via object.Equals, which calls its own Equals override, while the
			// strings use ordinal ==.
			return	Equals(ItemId, other.ItemId) &&
				ItemType == other.ItemType &&
				UnevaluatedInclude == other.UnevaluatedInclude;
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj.GetType() == GetType() && Equals((RdUpdateItemContext)obj);
		}
		
		public override int GetHashCode()
		{
			unchecked
			{
				var hash = 0;
				// Hashes combine as (id*31 + type)*31 + include; for example, hashes 1, 2, 3 give
				// (1*31+2)*31+3 = 1026.
				hash = hash * 31 + ItemId.GetHashCode();
				hash = hash * 31 + ItemType.GetHashCode();
				hash = hash * 31 + UnevaluatedInclude.GetHashCode();
				return hash;
			}
		}
		
		public void Print(PrettyPrinter printer)
		{
			printer.Println("RdUpdateItemContext (");
			using (printer.IndentCookie())
			{
				printer.Print("itemId = "); ItemId.PrintEx(printer); printer.Println();
				printer.Print("itemType = "); ItemType.PrintEx(printer); printer.Println();
				printer.Print("unevaluatedInclude = "); UnevaluatedInclude.PrintEx(printer); printer.Println();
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
