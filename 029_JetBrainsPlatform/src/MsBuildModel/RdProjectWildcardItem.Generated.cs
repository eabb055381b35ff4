/*
 * Carries one project item entry made of an item id, an include string, an optional exclude string
 * and a metadata list, and encodes it for the wire and compares it by value. Read decodes the
 * fields in the order id, include, exclude, metadata, and Write emits them in that same order, so
 * the two must change together. Equals, GetHashCode and Print each cover all four fields.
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
	public class RdProjectWildcardItem : RdItemWithMetadata {
		public RdProjectItemId Id {get; private set;}
		
		public string Include {get; private set;}
		
		public string Exclude {get; private set;}
		
		public RdProjectWildcardItem(
			RdProjectItemId id,
			string include,
			string exclude,
			List<RdProjectMetadata> metadata
		) : base(
			metadata
		)
		{
			// Id and include are required; exclude may stay null.
			if (id == null) throw new ArgumentNullException("id");
			if (include == null) throw new ArgumentNullException("include");
			
			Id = id;
			Include = include;
			Exclude = exclude;
		}
		
		
		public static CtxReadDelegate<string> ReadStringNullable = SerializersEx.NullableClass<string>(Serializers.ReadString);
		
		public static CtxReadDelegate<List<RdProjectMetadata>> ReadRdProjectMetadataList = SerializersEx.List(RdProjectMetadata.Read);
		/// <summary>
		/// Exclude is read through the nullable wrapper because it is the only field the
		/// constructor lets be null.
		/// </summary>
		public static CtxReadDelegate<RdProjectWildcardItem> Read = (ctx, reader) => 
		{
			var id = RdProjectItemId.Read(ctx, reader);
			var include = reader.ReadString();
			var exclude = ReadStringNullable(ctx, reader);
			var metadata = ReadRdProjectMetadataList(ctx, reader);
			return new RdProjectWildcardItem(id, include, exclude, metadata);
		};
		
		
		public static CtxWriteDelegate<string> WriteStringNullable = SerializersEx.NullableClass<string>(Serializers.WriteString);
		
		public static CtxWriteDelegate<List<RdProjectMetadata>> WriteRdProjectMetadataList = SerializersEx.List(RdProjectMetadata.Write);
		public static CtxWriteDelegate<RdProjectWildcardItem> Write = (ctx, writer, value) => 
		{
			RdProjectItemId.Write(ctx, writer, value.Id);
			writer.Write(value.Include);
			WriteStringNullable(ctx, writer, value.Exclude);
			WriteRdProjectMetadataList(ctx, writer, value.Metadata);
		};
		
		
		public bool Equals(RdProjectWildcardItem other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			
			// Metadata must hold equal items in the same order for SequenceEqual to succeed.
			return	Equals(Id, other.Id) &&
				Include == other.Include &&
				Exclude == other.Exclude &&
				Metadata.SequenceEqual(other.Metadata);
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires the exact same runtime type, so a subclass instance never equals an
			// instance of this class.
			return obj.GetType() == GetType() && Equals((RdProjectWildcardItem)obj);
		}
		
		public override int GetHashCode()
		{
			unchecked
			{
				var hash = 0;
				// Fields fold in as hash*31 + fieldHash, with overflow wrapping. For example,
				// field hashes 1, 2, 0, 3 give ((1*31+2)*31+0)*31+3 = 31714, and a null exclude
				// supplies the 0.
				hash = hash * 31 + Id.GetHashCode();
				hash = hash * 31 + Include.GetHashCode();
				hash = hash * 31 + (Exclude != null ? Exclude.GetHashCode() : 0);
				hash = hash * 31 + CollectionUtil.GetHashCode<RdProjectMetadata>(Metadata);
				return hash;
			}
		}
		
		public void Print(PrettyPrinter printer)
		{
			printer.Println("RdProjectWildcardItem (");
			using (printer.IndentCookie())
			{
				printer.Print("id = "); Id.PrintEx(printer); printer.Println();
				printer.Print("include = "); Include.PrintEx(printer); printer.Println();
				printer.Print("exclude = "); Exclude.PrintEx(printer); printer.Println();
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
