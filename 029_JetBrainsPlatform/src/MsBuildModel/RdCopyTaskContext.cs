/*
 * Bundles a copy-task result with the copy task's global properties so that both travel together
 * over the RdFramework protocol. Both parts are required. Equality, hashing, printing and
 * serialization all handle the data first and the properties second, each time passing the work to
 * that part's own Equals, GetHashCode, Print, Read or Write.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuildModel
{
    public class RdCopyTaskContext : IPrintable, IEquatable<RdCopyTaskContext>
    {
        public RdCopyTaskResult Data {get; private set;}
        public RdCopyTaskGlobalProperties Properties {get; private set;}
        /// <summary>
        /// Both arguments must be non-null; GetHashCode below calls into them directly and depends
        /// on this check.
        /// </summary>
        public RdCopyTaskContext(RdCopyTaskResult data, RdCopyTaskGlobalProperties properties
        )                                   
        {
            if (data == null) throw new ArgumentNullException("data");
            if (properties == null) throw new ArgumentNullException("properties");

            Data = data;
            Properties = properties;
        }



        /// <summary>
        /// The exact runtime type must match before the typed comparison runs.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this == obj) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((RdCopyTaskContext) obj);
        }

        public bool Equals(RdCopyTaskContext other)
        {
            if (other == null) return false;
            if (this == other) return true;
            // Both parts are compared by their own Equals through the static helper.
            return Equals(Data, other.Data) && Equals(Properties, other.Properties);
        }

        /// <summary>
        /// Example: part hashes of 4 and 9 give (0 * 31 + 4) * 31 + 9 = 133.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int __r = 0;
                __r = __r * 31 + Data.GetHashCode();
                __r = __r * 31 + Properties.GetHashCode();
                return __r;
            }
        }

        /// <summary>
        /// Prints data, then properties, each on its own indented line.
        /// </summary>
        public void Print(PrettyPrinter printer)
        {
            printer.Println("RdCopyTaskContext (");
            using (printer.IndentCookie())
            {
                printer.Print("data = "); Data.PrintEx(printer); printer.Println();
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


        /// <summary>
        /// Reads the data part and then the properties part; this order must match Write.
        /// </summary>
        [UsedImplicitly]
        public static CtxReadDelegate<RdCopyTaskContext> Read = (ctx, reader) =>
        {
            RdCopyTaskResult data = RdCopyTaskResult.Read(ctx, reader);
            RdCopyTaskGlobalProperties properties = RdCopyTaskGlobalProperties.Read(ctx, reader);
            RdCopyTaskContext res = new RdCopyTaskContext(data, properties);
            return res;
        };


        /// <summary>
        /// Writes the data before the properties, matching Read.
        /// </summary>
        [UsedImplicitly]
        public static CtxWriteDelegate<RdCopyTaskContext> Write = (ctx, writer, value) =>
        {
            RdCopyTaskResult.Write(ctx, writer, value.Data);
            RdCopyTaskGlobalProperties.Write(ctx, writer, value.Properties);
        };



    }

}
