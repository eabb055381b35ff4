/*
 * Pairs one project configuration with the list of project properties that goes with it, and
 * carries that pair across the RdFramework protocol. Both members are required. Equality compares
 * the configuration through static Equals and the list in order, and the hash folds the two in
 * that same order. Read and Write move the configuration first, then the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuildModel
{
    /// <summary>
    /// Reactive models for calculating props and items
    /// </summary>
    public class RdCalculatePropertiesConfiguration : IPrintable, IEquatable<RdCalculatePropertiesConfiguration>
    {
        public RdProjectConfiguration Configuration {get; private set;}
        public List<RdProjectProperty> Properties {get; private set;}
        /// <summary>
        /// Stores both references as given; a null for either throws ArgumentNullException with the
        /// parameter name.
        /// </summary>
        public RdCalculatePropertiesConfiguration(RdProjectConfiguration configuration, List<RdProjectProperty> properties
        )                                   
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (properties == null) throw new ArgumentNullException("properties");

            Configuration = configuration;
            Properties = properties;
        }



        /// <summary>
        /// Only an object of exactly the same runtime type can be equal; the typed overload does
        /// the member comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this == obj) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((RdCalculatePropertiesConfiguration) obj);
        }

        public bool Equals(RdCalculatePropertiesConfiguration other)
        {
            if (other == null) return false;
            if (this == other) return true;
            // Configuration equality is passed to RdProjectConfiguration's own Equals through the
            // static helper. The property list must match element for element, in the same order.
            return Equals(Configuration, other.Configuration) && Properties.SequenceEqual(other.Properties);
        }

        /// <summary>
        /// Example: if the configuration hashes to 2 and the list to 5, the result is (0 * 31 + 2)
        /// * 31 + 5 = 67. Calling GetHashCode on Configuration directly relies on the constructor's
        /// null check.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int __r = 0;
                __r = __r * 31 + Configuration.GetHashCode();
                __r = __r * 31 + CollectionUtil.GetHashCode<RdProjectProperty>(Properties);
                return __r;
            }
        }

        /// <summary>
        /// Prints each member on its own indented line, between the type name and a closing
        /// parenthesis.
        /// </summary>
        public void Print(PrettyPrinter printer)
        {
            printer.Println("RdCalculatePropertiesConfiguration (");
            using (printer.IndentCookie())
            {
                printer.Print("configuration = "); Configuration.PrintEx(printer); printer.Println();
                printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
            }
            printer.Print(")");
        }

        public override string ToString()
        {
            SingleLinePrettyPrinter printer = new SingleLinePrettyPrinter();
            Print(printer);
            return printer.ToString();
        }

        #region Abbreviations


        /// <summary>
        /// The list reader is built once from RdProjectProperty.Read, so each element is decoded by
        /// that type's own reader.
        /// </summary>
        public static CtxReadDelegate<List<RdProjectProperty>> ReadRdProjectPropertyList = SerializersEx.List(RdProjectProperty.Read);

        #endregion

        /// <summary>
        /// Decodes the configuration before the list; Write below must keep that order.
        /// </summary>
        [UsedImplicitly]
        public static CtxReadDelegate<RdCalculatePropertiesConfiguration> Read = (ctx, reader) =>
        {
            RdProjectConfiguration configuration = RdProjectConfiguration.Read(ctx, reader);
            List<RdProjectProperty> properties = ReadRdProjectPropertyList(ctx, reader);
            RdCalculatePropertiesConfiguration res = new RdCalculatePropertiesConfiguration(configuration, properties);
            return res;
        };


        #region Abbreviations

        /// <summary>
        /// Writer twin of the list reader above, so lists round-trip in the same element format.
        /// </summary>
        public static CtxWriteDelegate<List<RdProjectProperty>> WriteRdProjectPropertyList = SerializersEx.List(RdProjectProperty.Write);

        #endregion

        /// <summary>
        /// Writes the configuration first, then the properties, mirroring Read.
        /// </summary>
        [UsedImplicitly]
        public static CtxWriteDelegate<RdCalculatePropertiesConfiguration> Write = (ctx, writer, value) =>
        {
            RdProjectConfiguration.Write(ctx, writer, value.Configuration);
            WriteRdProjectPropertyList(ctx, writer, value.Properties);
        };



    }

}
