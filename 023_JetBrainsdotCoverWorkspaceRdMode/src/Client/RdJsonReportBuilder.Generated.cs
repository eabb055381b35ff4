/*
 * Client-side Rd model wrapping one asynchronous remote call that sends an RdReportBuilderArg and
 * returns Unit. Both constructors funnel through the private one, which sets Async and registers
 * the call under the name "buildReport". Read and Write transfer the RdId followed by the call, in
 * that order.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Serialization;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Client {
	public class RdJsonReportBuilder : RdBindableBase {
		[NotNull]
		private readonly RdCall<RdReportBuilderArg, Unit> _BuildReport;
		
		[NotNull] public IRdCall<RdReportBuilderArg, Unit> BuildReport => _BuildReport;
		
		//constructor
		private RdJsonReportBuilder([NotNull] RdCall<RdReportBuilderArg, Unit> buildReport)
		{
			// This check also covers the Read path, so Print and Write can dereference the call
			// without checks.
			if (buildReport == null) throw new ArgumentNullException("buildReport");
			_BuildReport = buildReport;
			
			_BuildReport.Async = true;
			BindableChildren.Add(new KeyValuePair<string, object>("buildReport", _BuildReport));
		}
		
		/// <summary>
		/// The Unit response uses ReadVoid/WriteVoid, so only the RdReportBuilderArg request
		/// carries data.
		/// </summary>
		public RdJsonReportBuilder() : this(
			new RdCall<RdReportBuilderArg, Unit>(RdReportBuilderArg.Read, RdReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid)
		) {}
		
		public override void Print(PrettyPrinter printer) {
			printer.Println("RdJsonReportBuilder (");
			using (printer.IndentCookie()) {
				printer.Print("buildReport = "); _BuildReport.PrintEx(printer); printer.Println();
			}
			printer.Print(")");
		}
		
		public override string ToString() {
			var printer = new SingleLinePrettyPrinter();
			Print(printer);
			return printer.ToString();
		}
		
		
		public static CtxReadDelegate<RdJsonReportBuilder> Read = (SerializationCtx ctx, UnsafeReader reader) =>
		{
			var id = RdId.Read(reader);
			var buildReport = RdCall<RdReportBuilderArg, Unit>.Read(ctx, reader, RdReportBuilderArg.Read, RdReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid);
			// WithId gives the rebuilt model the id read from the stream, keeping it matched with
			// the model written by the other side.
			var _result = new RdJsonReportBuilder(buildReport).WithId(id);
			return _result;
		};
		
		public static CtxWriteDelegate<RdJsonReportBuilder> Write = (SerializationCtx ctx, UnsafeWriter writer, RdJsonReportBuilder value) =>
		{
			value.RdId.Write(writer);
			RdCall<RdReportBuilderArg, Unit>.Write(ctx, writer, value._BuildReport);
		};
	}
}
