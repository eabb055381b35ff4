/*
 * Wraps the list of input properties for a properties calculation in a one-member value that the
 * RdFramework protocol can send. The list is required, and equality and hashing depend on it
 * alone, including its element order. Read and Write move just that list.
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
    public class RdCalculatePropertiesContext : IPrintable, IEquatable<RdCalculatePropertiesContext>
    {
        public List<RdInputProperty> Properties {get; private set;}
        /// <summary>
        /// Keeps the given list itself, so adding to it afterwards changes this object's equality
        /// and hash.
        /// </summary>
        public RdCalculatePropertiesContext(List<RdInputProperty> properties)                
        {
            if (properties == null) throw new ArgumentNullException("properties");

            Properties = properties;
        }



        /// <summary>
        /// An object of any other runtime type, including a derived class, is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this == obj) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((RdCalculatePropertiesContext) obj);
        }

        public bool Equals(RdCalculatePropertiesContext other)
        {
            if (other == null) return false;
            if (this == other) return true;
            // Order matters: the same properties in a different sequence make the contexts
            // unequal.
            return Properties.SequenceEqual(other.Properties);
        }

        /// <summary>
        /// With one member, the fold reduces to the list's hash: 0 * 31 + h = h.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int __r = 0;
                __r = __r * 31 + CollectionUtil.GetHashCode<RdInputProperty>(Properties);
                return __r;
            }
        }

        /// <summary>
        /// Same layout as the sibling models: the type name, one indented line for the list, then
        /// ")".
        /// </summary>
        public void Print(PrettyPrinter printer)
        {
            printer.Println("RdCalculatePropertiesContext (");
            using (printer.IndentCookie())
            {
                printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
            }
            printer.Print(")");
        }

        /// <summary>
        /// Renders through Print, so both outputs share one format.
        /// </summary>
        public override string ToString()
        {
            SingleLinePrettyPrinter printer = new SingleLinePrettyPrinter();
            Print(printer);
            return printer.ToString();
        }

        #region Abbreviations


        /// <summary>
        /// Element-wise list reader reused by Read. It must stay paired with
        /// WriteRdInputPropertyList so that the wire format matches.
        /// </summary>
        public static CtxReadDelegate<List<RdInputProperty>> ReadRdInputPropertyList = SerializersEx.List(RdInputProperty.Read);

        #endregion

        /// <summary>
        /// The whole wire form is the list; the constructor's null check then applies to whatever
        /// the list reader returns.
        /// </summary>
        [UsedImplicitly]
        public static CtxReadDelegate<RdCalculatePropertiesContext> Read = (ctx, reader) =>
        {
            List<RdInputProperty> properties = ReadRdInputPropertyList(ctx, reader);
            RdCalculatePropertiesContext res = new RdCalculatePropertiesContext(properties);
            return res;
        };


        #region Abbreviations

        public static CtxWriteDelegate<List<RdInputProperty>> WriteRdInputPropertyList = SerializersEx.List(RdInputProperty.Write);

        #endregion

        [UsedImplicitly]
        public static CtxWriteDelegate<RdCalculatePropertiesContext> Write = (ctx, writer, value) =>
        {
            WriteRdInputPropertyList(ctx, writer, value.Properties);
        };



    }

}
