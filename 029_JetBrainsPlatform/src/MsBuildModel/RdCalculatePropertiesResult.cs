/*
 * Carries the outcome of a properties calculation: a list of import strings, a list of project
 * properties, and a list of per-configuration entries of type RdCalculatePropertiesConfiguration.
 * All three lists are required and kept as passed in. Equality, hashing, printing and the
 * Read/Write delegates all visit the members in the order imports, properties, configurations.
 * Nested configurations are read and written through that type's own delegates, so a change to its
 * wire layout changes this one too.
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
    public class RdCalculatePropertiesResult : IPrintable, IEquatable<RdCalculatePropertiesResult>
    {
        public List<string> Imports {get; private set;}
        public List<RdProjectProperty> Properties {get; private set;}
        public List<RdCalculatePropertiesConfiguration> Configurations {get; private set;}
        /// <summary>
        /// Each null list throws ArgumentNullException naming it; empty lists are accepted.
        /// </summary>
        public RdCalculatePropertiesResult(List<string> imports, List<RdProjectProperty> properties, List<RdCalculatePropertiesConfiguration> configurations
        )                                   
        {
            if (imports == null) throw new ArgumentNullException("imports");
            if (properties == null) throw new ArgumentNullException("properties");
            if (configurations == null) throw new ArgumentNullException("configurations");

            Imports = imports;
            Properties = properties;
            Configurations = configurations;
        }



        /// <summary>
        /// Runtime types must match exactly before the typed comparison runs.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this == obj) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((RdCalculatePropertiesResult) obj);
        }

        public bool Equals(RdCalculatePropertiesResult other)
        {
            if (other == null) return false;
            if (this == other) return true;
            // Each list is compared in order using its elements' Equals, so configurations are
            // matched through RdCalculatePropertiesConfiguration.Equals. The same entries in
            // another order make two results unequal.
            return Imports.SequenceEqual(other.Imports) && Properties.SequenceEqual(other.Properties) && Configurations.SequenceEqual(other.Configurations);
        }

        /// <summary>
        /// Folds three list hashes in member order. With list hashes 1, 2 and 3 the result is ((0 *
        /// 31 + 1) * 31 + 2) * 31 + 3 = 1026.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int __r = 0;
                __r = __r * 31 + CollectionUtil.GetHashCode<string>(Imports);
                __r = __r * 31 + CollectionUtil.GetHashCode<RdProjectProperty>(Properties);
                __r = __r * 31 + CollectionUtil.GetHashCode<RdCalculatePropertiesConfiguration>(Configurations);
                return __r;
            }
        }

        /// <summary>
        /// Prints the three lists in member order, each on its own indented line, and closes with
        /// ")".
        /// </summary>
        public void Print(PrettyPrinter printer)
        {
            printer.Println("RdCalculatePropertiesResult (");
            using (printer.IndentCookie())
            {
                printer.Print("imports = "); Imports.PrintEx(printer); printer.Println();
                printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
                printer.Print("configurations = "); Configurations.PrintEx(printer); printer.Println();
            }
            printer.Print(")");
        }

        /// <summary>
        /// Builds the text through Print, so ToString follows the same member order.
        /// </summary>
        public override string ToString()
        {
            SingleLinePrettyPrinter printer = new SingleLinePrettyPrinter();
            Print(printer);
            return printer.ToString();
        }

        #region Abbreviations


        /// <summary>
        /// Readers built once: one for the import strings, and list readers that hand element
        /// decoding to RdProjectProperty.Read and RdCalculatePropertiesConfiguration.Read.
        /// </summary>
        public static CtxReadDelegate<List<string>> ReadStringList = SerializersEx.List(Serializers.ReadString);

        public static CtxReadDelegate<List<RdProjectProperty>> ReadRdProjectPropertyList = SerializersEx.List(RdProjectProperty.Read);

        public static CtxReadDelegate<List<RdCalculatePropertiesConfiguration>> ReadRdCalculatePropertiesConfigurationList = SerializersEx.List(RdCalculatePropertiesConfiguration.Read);

        #endregion

        /// <summary>
        /// Reads imports, properties and configurations in that order. Each nested configuration
        /// consumes its own configuration followed by its property list.
        /// </summary>
        [UsedImplicitly]
        public static CtxReadDelegate<RdCalculatePropertiesResult> Read = (ctx, reader) =>
        {
            List<string> imports = ReadStringList(ctx, reader);
            List<RdProjectProperty> properties = ReadRdProjectPropertyList(ctx, reader);
            List<RdCalculatePropertiesConfiguration> configurations = ReadRdCalculatePropertiesConfigurationList(ctx, reader);
            RdCalculatePropertiesResult res = new RdCalculatePropertiesResult(imports, properties, configurations);
            return res;
        };


        #region Abbreviations

        /// <summary>
        /// Writer counterparts, paired one for one with the readers above.
        /// </summary>
        public static CtxWriteDelegate<List<string>> WriteStringList = SerializersEx.List(Serializers.WriteString);

        public static CtxWriteDelegate<List<RdProjectProperty>> WriteRdProjectPropertyList = SerializersEx.List(RdProjectProperty.Write);

        public static CtxWriteDelegate<List<RdCalculatePropertiesConfiguration>> WriteRdCalculatePropertiesConfigurationList = SerializersEx.List(RdCalculatePropertiesConfiguration.Write);

        #endregion

        /// <summary>
        /// Writes the three lists in the same order Read expects them.
        /// </summary>
        [UsedImplicitly]
        public static CtxWriteDelegate<RdCalculatePropertiesResult> Write = (ctx, writer, value) =>
        {
            WriteStringList(ctx, writer, value.Imports);
            WriteRdProjectPropertyList(ctx, writer, value.Properties);
            WriteRdCalculatePropertiesConfigurationList(ctx, writer, value.Configurations);
        };



    }

}
