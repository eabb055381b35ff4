/*
 * Describes one property change as a name, a new value and an optional project configuration, and
 * encodes, compares and prints it. Write emits the name, then the new value, then the
 * configuration through a nullable wrapper, and Read decodes in that same order; reordering either
 * side alone breaks decoding. Equality and hashing treat a null configuration as a value of its
 * own.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;

namespace JetBrains.Platform.MsBuildModel {
	public class RdSaveProperty : IPrintable, IEquatable<RdSaveProperty> {
		public string Name {get; private set;}
		
		public string NewValue {get; private set;}
		
		public RdProjectConfiguration Configuration {get; private set;}
		
		public RdSaveProperty(
			string name,
			string newValue,
			RdProjectConfiguration configuration
		)
		{
			// Name and new value are required. A null configuration is allowed and survives the
			// round trip through the nullable serializers.
			if (name == null) throw new ArgumentNullException("name");
			if (newValue == null) throw new ArgumentNullException("newValue");
			
			Name = name;
			NewValue = newValue;
			Configuration = configuration;
		}
		
		
		/// <summary>
		/// Built once from RdProjectConfiguration.Read, so a missing configuration decodes as null
		/// rather than as an object.
		/// </summary>
		public static CtxReadDelegate<RdProjectConfiguration> ReadRdProjectConfigurationNullable = SerializersEx.NullableClass(RdProjectConfiguration.Read);
		public static CtxReadDelegate<RdSaveProperty> Read = (ctx, reader) => 
		{
			var name = reader.ReadString();
			var newValue = reader.ReadString();
			var configuration = ReadRdProjectConfigurationNullable(ctx, reader);
			return new RdSaveProperty(name, newValue, configuration);
		};
		
		
		public static CtxWriteDelegate<RdProjectConfiguration> WriteRdProjectConfigurationNullable = SerializersEx.NullableClass(RdProjectConfiguration.Write);
		public static CtxWriteDelegate<RdSaveProperty> Write = (ctx, writer, value) => 
		{
			writer.Write(value.Name);
			writer.Write(value.NewValue);
			WriteRdProjectConfigurationNullable(ctx, writer, value.Configuration);
		};
		
		
		public bool Equals(RdSaveProperty other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			
			// object.Equals on Configuration gives true for two nulls and false when only one side
			// is null.
			return	Name == other.Name &&
				NewValue == other.NewValue &&
				Equals(Configuration, other.Configuration);
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj.GetType() == GetType() && Equals((RdSaveProperty)obj);
		}
		
		public override int GetHashCode()
		{
			unchecked
			{
				var hash = 0;
				hash = hash * 31 + Name.GetHashCode();
				hash = hash * 31 + NewValue.GetHashCode();
				// A null configuration adds 0. For example, name hash 4, value hash 5 and no
				// configuration give (4*31+5)*31+0 = 3999.
				hash = hash * 31 + (Configuration != null ? Configuration.GetHashCode() : 0);
				return hash;
			}
		}
		
		public void Print(PrettyPrinter printer)
		{
			printer.Println("RdSaveProperty (");
			using (printer.IndentCookie())
			{
				printer.Print("name = "); Name.PrintEx(printer); printer.Println();
				printer.Print("newValue = "); NewValue.PrintEx(printer); printer.Println();
				printer.Print("configuration = "); Configuration.PrintEx(printer); printer.Println();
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
