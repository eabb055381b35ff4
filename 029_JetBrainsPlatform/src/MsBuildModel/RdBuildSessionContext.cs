/*
 * Holds the settings for one build session as values that only the constructor can set: a list of
 * input properties, a node count, a target, a tools version, logging switches and verbosities, an
 * optional log file path, the names of properties to evaluate, and a log-mode flag. The
 * constructor rejects null for three required reference members. Equality, hashing and printing
 * all go through the twelve members in declaration order. The static Read and Write delegates move
 * an instance over the RdFramework wire in that same order, so the two must always be changed
 * together.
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
    /// Reactive model according to which build sessions will be run
    /// </summary>
    public class RdBuildSessionContext : IPrintable, IEquatable<RdBuildSessionContext>
    {
        /// <summary>
        /// The caller's list is stored as it is, not copied, so later changes to that list also
        /// change this object's equality and hash.
        /// </summary>
        public List<RdInputProperty> Properties {get; private set;}
        public int NodeCount {get; private set;}
        public string Target {get; private set;}
        public string ToolsVersion {get; private set;}
        public RdMessageImportance MessageImportance {get; private set;}
        public bool LogToOutput {get; private set;}
        public RdVerbosityLevel OutputLoggerVerbosity {get; private set;}
        public bool LogToFile {get; private set;}
        public RdVerbosityLevel FileLoggerVerbosity {get; private set;}
        public string FileLoggerPath {get; private set;}
        public List<string> PropertiesToEvaluate {get; private set;}
        public bool NewLogMode {get; private set;}
        /// <summary>
        /// Only properties, target and propertiesToEvaluate are checked for null. toolsVersion and
        /// fileLoggerPath may be null, which is why they get nullable serializers and null-aware
        /// hashing below. nodeCount is stored without any range check.
        /// </summary>
        public RdBuildSessionContext(List<RdInputProperty> properties, int nodeCount, string target, string toolsVersion, RdMessageImportance messageImportance, bool logToOutput, RdVerbosityLevel outputLoggerVerbosity, bool logToFile, RdVerbosityLevel fileLoggerVerbosity, string fileLoggerPath, List<string> propertiesToEvaluate, bool newLogMode
        )                                   
        {
            if (properties == null) throw new ArgumentNullException("properties");
            if (target == null) throw new ArgumentNullException("target");
            if (propertiesToEvaluate == null) throw new ArgumentNullException("propertiesToEvaluate");

            Properties = properties;
            NodeCount = nodeCount;
            Target = target;
            ToolsVersion = toolsVersion;
            MessageImportance = messageImportance;
            LogToOutput = logToOutput;
            OutputLoggerVerbosity = outputLoggerVerbosity;
            LogToFile = logToFile;
            FileLoggerVerbosity = fileLoggerVerbosity;
            FileLoggerPath = fileLoggerPath;
            PropertiesToEvaluate = propertiesToEvaluate;
            NewLogMode = newLogMode;
        }



        /// <summary>
        /// The runtime types must match exactly, so a derived-class instance never equals a base
        /// instance even when every member matches. The == here compares references, because the
        /// class defines no operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this == obj) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((RdBuildSessionContext) obj);
        }

        public bool Equals(RdBuildSessionContext other)
        {
            if (other == null) return false;
            if (this == other) return true;
            // Lists are compared element by element in order, so [a, b] and [b, a] differ. The two
            // nullable strings go through static Equals, so two nulls count as equal.
            return Properties.SequenceEqual(other.Properties) && NodeCount == other.NodeCount && Target == other.Target && Equals(ToolsVersion, other.ToolsVersion) && MessageImportance == other.MessageImportance && LogToOutput == other.LogToOutput && OutputLoggerVerbosity == other.OutputLoggerVerbosity && LogToFile == other.LogToFile && FileLoggerVerbosity == other.FileLoggerVerbosity && Equals(FileLoggerPath, other.FileLoggerPath) && PropertiesToEvaluate.SequenceEqual(other.PropertiesToEvaluate) && NewLogMode == other.NewLogMode;
        }

        /// <summary>
        /// Folds each member into a running value as r = r * 31 + h, in the same order Equals
        /// checks them. unchecked lets the multiplication wrap instead of throwing. Target is
        /// hashed directly because the constructor forbids null, while a missing nullable string
        /// adds 0. Enums add their underlying int.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int __r = 0;
                __r = __r * 31 + CollectionUtil.GetHashCode<RdInputProperty>(Properties);
                __r = __r * 31 + NodeCount.GetHashCode();
                __r = __r * 31 + Target.GetHashCode();
                __r = __r * 31 + (ToolsVersion != null ? ToolsVersion.GetHashCode() : 0);
                __r = __r * 31 + (int) MessageImportance;
                __r = __r * 31 + LogToOutput.GetHashCode();
                __r = __r * 31 + (int) OutputLoggerVerbosity;
                __r = __r * 31 + LogToFile.GetHashCode();
                __r = __r * 31 + (int) FileLoggerVerbosity;
                __r = __r * 31 + (FileLoggerPath != null ? FileLoggerPath.GetHashCode() : 0);
                __r = __r * 31 + CollectionUtil.GetHashCode<string>(PropertiesToEvaluate);
                __r = __r * 31 + NewLogMode.GetHashCode();
                return __r;
            }
        }

        /// <summary>
        /// Prints the type name, then each member as "name = value" on its own indented line. It
        /// ends with ")" and no trailing newline, so the caller decides what follows. The using
        /// block restores the indentation when it ends.
        /// </summary>
        public void Print(PrettyPrinter printer)
        {
            printer.Println("RdBuildSessionContext (");
            using (printer.IndentCookie())
            {
                printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
                printer.Print("nodeCount = "); NodeCount.PrintEx(printer); printer.Println();
                printer.Print("target = "); Target.PrintEx(printer); printer.Println();
                printer.Print("toolsVersion = "); ToolsVersion.PrintEx(printer); printer.Println();
                printer.Print("messageImportance = "); MessageImportance.PrintEx(printer); printer.Println();
                printer.Print("logToOutput = "); LogToOutput.PrintEx(printer); printer.Println();
                printer.Print("outputLoggerVerbosity = "); OutputLoggerVerbosity.PrintEx(printer); printer.Println();
                printer.Print("logToFile = "); LogToFile.PrintEx(printer); printer.Println();
                printer.Print("fileLoggerVerbosity = "); FileLoggerVerbosity.PrintEx(printer); printer.Println();
                printer.Print("fileLoggerPath = "); FileLoggerPath.PrintEx(printer); printer.Println();
                printer.Print("propertiesToEvaluate = "); PropertiesToEvaluate.PrintEx(printer); printer.Println();
                printer.Print("newLogMode = "); NewLogMode.PrintEx(printer); printer.Println();
            }
            printer.Print(")");
        }

        /// <summary>
        /// Reuses Print with a SingleLinePrettyPrinter, so the text keeps Print's member order and
        /// labels.
        /// </summary>
        public override string ToString()
        {
            SingleLinePrettyPrinter printer = new SingleLinePrettyPrinter();
            Print(printer);
            return printer.ToString();
        }

        #region Abbreviations


        /// <summary>
        /// These list and nullable-string readers are built once from the element readers. Read
        /// uses them so that each list and optional string is decoded in the same layout the
        /// matching writers further down produce.
        /// </summary>
        public static CtxReadDelegate<List<RdInputProperty>> ReadRdInputPropertyList = SerializersEx.List(RdInputProperty.Read);

        public static CtxReadDelegate<string> ReadStringNullable = SerializersEx.NullableClass(Serializers.ReadString);


        public static CtxReadDelegate<List<string>> ReadStringList = SerializersEx.List(Serializers.ReadString);

        #endregion

        /// <summary>
        /// Reads the members in exactly the order Write emits them: properties, node count, target,
        /// tools version, then three enums as ints with two bools between them, then file path,
        /// evaluated property names and log mode. Reading any field out of order shifts every later
        /// one.
        /// </summary>
        [UsedImplicitly]
        public static CtxReadDelegate<RdBuildSessionContext> Read = (ctx, reader) =>
        {
            List<RdInputProperty> properties = ReadRdInputPropertyList(ctx, reader);
            int nodeCount = reader.ReadInt();
            string target = reader.ReadString();
            string toolsVersion = ReadStringNullable(ctx, reader);
            // Enums travel as plain ints, matching the (int) casts in Write.
            RdMessageImportance messageImportance = (RdMessageImportance)reader.ReadInt();
            bool logToOutput = reader.ReadBool();
            RdVerbosityLevel outputLoggerVerbosity = (RdVerbosityLevel)reader.ReadInt();
            bool logToFile = reader.ReadBool();
            RdVerbosityLevel fileLoggerVerbosity = (RdVerbosityLevel)reader.ReadInt();
            string fileLoggerPath = ReadStringNullable(ctx, reader);
            List<string> propertiesToEvaluate = ReadStringList(ctx, reader);
            bool newLogMode = reader.ReadBool();
            // Building the result through the constructor applies its null checks to the decoded
            // values as well.
            RdBuildSessionContext res = new RdBuildSessionContext(properties, nodeCount, target, toolsVersion, messageImportance, logToOutput, outputLoggerVerbosity, logToFile, fileLoggerVerbosity, fileLoggerPath, propertiesToEvaluate, newLogMode);
            return res;
        };


        #region Abbreviations

        /// <summary>
        /// Writer counterparts of the readers above. Each pair must stay symmetric so that a round
        /// trip gives back an equal object.
        /// </summary>
        public static CtxWriteDelegate<List<RdInputProperty>> WriteRdInputPropertyList = SerializersEx.List(RdInputProperty.Write);


        public static CtxWriteDelegate<string> WriteStringNullable = SerializersEx.NullableClass(Serializers.WriteString);


        public static CtxWriteDelegate<List<string>> WriteStringList = SerializersEx.List(Serializers.WriteString);

        #endregion

        /// <summary>
        /// Emits the members in the order Read consumes them. Target uses the plain string writer,
        /// with no null marker, which fits the constructor's ban on a null target.
        /// </summary>
        [UsedImplicitly]
        public static CtxWriteDelegate<RdBuildSessionContext> Write = (ctx, writer, value) =>
        {
            WriteRdInputPropertyList(ctx, writer, value.Properties);
            writer.Write(value.NodeCount);
            writer.Write(value.Target);
            WriteStringNullable(ctx, writer, value.ToolsVersion);
            writer.Write((int)value.MessageImportance);
            writer.Write(value.LogToOutput);
            writer.Write((int)value.OutputLoggerVerbosity);
            writer.Write(value.LogToFile);
            writer.Write((int)value.FileLoggerVerbosity);
            WriteStringNullable(ctx, writer, value.FileLoggerPath);
            WriteStringList(ctx, writer, value.PropertiesToEvaluate);
            writer.Write(value.NewLogMode);
        };



    }

}
