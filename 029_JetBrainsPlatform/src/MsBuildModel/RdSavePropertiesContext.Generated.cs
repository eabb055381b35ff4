/*
 * Carries a required list of property changes as one payload, encoding it as a list of
 * RdSaveProperty entries. Read and Write both go through list serializers built once from
 * RdSaveProperty's element serializers, and value equality compares the list item by item.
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
	public class RdSavePropertiesContext : IPrintable, IEquatable<RdSavePropertiesContext> {
		public List<RdSaveProperty> Properties {get; private set;}
		
		public RdSavePropertiesContext(
			List<RdSaveProperty> properties
		)
		{
			// Only a null list is rejected. An empty list is valid, and the list is stored as
			// passed, without a copy.
			if (properties == null) throw new ArgumentNullException("properties");
			
			Properties = properties;
		}
		
		
		public static CtxReadDelegate<List<RdSaveProperty>> ReadRdSavePropertyList = SerializersEx.List(RdSaveProperty.Read);
		public static CtxReadDelegate<RdSavePropertiesContext> Read = (ctx, reader) => 
		{
			var properties = ReadRdSavePropertyList(ctx, reader);
			return new RdSavePropertiesContext(properties);
		};
		
		
		public static CtxWriteDelegate<List<RdSaveProperty>> WriteRdSavePropertyList = SerializersEx.List(RdSaveProperty.Write);
		public static CtxWriteDelegate<RdSavePropertiesContext> Write = (ctx, writer, value) => 
		{
			WriteRdSavePropertyList(ctx, writer, value.Properties);
		};
		
		
		public bool Equals(RdSavePropertiesContext other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			
			// Order matters: the same properties in a different order make the contexts unequal.
			return	Properties.SequenceEqual(other.Properties);
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj.GetType() == GetType() && Equals((RdSavePropertiesContext)obj);
		}
		
		public override int GetHashCode()
		{
			unchecked
			{
				var hash = 0;
				// This reduces to 0*31 + the list hash, so it equals the collection hash from
				// CollectionUtil.
				hash = hash * 31 + CollectionUtil.GetHashCode<RdSaveProperty>(Properties);
				return hash;
			}
		}
		
		public void Print(PrettyPrinter printer)
		{
			printer.Println("RdSavePropertiesContext (");
			using (printer.IndentCookie())
			{
				printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
			}
			printer.Print(")");
		}
		
		/// <summary>
		/// Reuses Print with a SingleLinePrettyPrinter, so ToString and Print show the same fields.
		/// </summary>
		public override string ToString()
		{
			var printer = new SingleLinePrettyPrinter();
			Print(printer);
			return printer.ToString();
		}
	}
}
