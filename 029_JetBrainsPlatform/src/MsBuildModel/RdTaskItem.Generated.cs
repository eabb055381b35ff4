/*
 * Represents one task item as an item spec string plus a metadata list held by its base class, and
 * encodes, compares and prints it. Read takes the spec and then the metadata list, matching the
 * order Write emits them. Equality and the hash cover the spec and every metadata entry in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuildModel {
	public class RdTaskItem : RdItemWithMetadata {
		public string ItemSpec {get; private set;}
		
		public RdTaskItem(
			string itemSpec,
			List<RdProjectMetadata> metadata
		) : base(
			metadata
		)
		{
			// Only the spec is checked here. The metadata list is handed to the base constructor
			// and read back through Metadata.
			if (itemSpec == null) throw new ArgumentNullException("itemSpec");
			
			ItemSpec = itemSpec;
		}
		
		
		public static CtxReadDelegate<List<RdProjectMetadata>> ReadRdProjectMetadataList = SerializersEx.List(RdProjectMetadata.Read);
		public static CtxReadDelegate<RdTaskItem> Read = (ctx, reader) => 
		{
			var itemSpec = reader.ReadString();
			var metadata = ReadRdProjectMetadataList(ctx, reader);
			return new RdTaskItem(itemSpec, metadata);
		};
		
		
		public static CtxWriteDelegate<List<RdProjectMetadata>> WriteRdProjectMetadataList = SerializersEx.List(RdProjectMetadata.Write);
		public static CtxWriteDelegate<RdTaskItem> Write = (ctx, writer, value) => 
		{
			writer.Write(value.ItemSpec);
			WriteRdProjectMetadataList(ctx, writer, value.Metadata);
		};
		
		
		public bool Equals(RdTaskItem other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			
			// Metadata lists match only when they hold equal items at equal positions.
			return	ItemSpec == other.ItemSpec &&
				Metadata.SequenceEqual(other.Metadata);
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The exact-type test keeps an instance of a derived class from equaling a plain
			// RdTaskItem.
			return obj.GetType() == GetType() && Equals((RdTaskItem)obj);
		}
		
		public override int GetHashCode()
		{
			unchecked
			{
				var hash = 0;
				// A spec hash of 3 and a metadata hash of 1 give 3*31+1 = 94.
				hash = hash * 31 + ItemSpec.GetHashCode();
				hash = hash * 31 + CollectionUtil.GetHashCode<RdProjectMetadata>(Metadata);
				return hash;
			}
		}
		
		public void Print(PrettyPrinter printer)
		{
			printer.Println("RdTaskItem (");
			using (printer.IndentCookie())
			{
				printer.Print("itemSpec = "); ItemSpec.PrintEx(printer); printer.Println();
				printer.Print("metadata = "); Metadata.PrintEx(printer); printer.Println();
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
