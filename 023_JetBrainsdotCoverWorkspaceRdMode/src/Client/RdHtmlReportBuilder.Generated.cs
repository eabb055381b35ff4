/*
 * Client-side Rd model with a single asynchronous remote call that takes an RdHtmlReportBuilderArg
 * and returns Unit, so the response carries no result value. The public constructor and the Read
 * delegate both go through the private constructor. That constructor marks the call Async and
 * registers it as the bindable child "buildReport". Write emits the model's RdId and then the
 * call, the same order in which Read consumes them.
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
	public class RdHtmlReportBuilder : RdBindableBase {
		[NotNull]
		private readonly RdCall<RdHtmlReportBuilderArg, Unit> _BuildReport;
		
		[NotNull] public IRdCall<RdHtmlReportBuilderArg, Unit> BuildReport => _BuildReport;
		
		//constructor
		private RdHtmlReportBuilder([NotNull] RdCall<RdHtmlReportBuilderArg, Unit> buildReport)
		{
			// This check also covers calls rebuilt by Read, so Print and Write can dereference the
			// field without checks.
			if (buildReport == null) throw new ArgumentNullException("buildReport");
			_BuildReport = buildReport;
			
			_BuildReport.Async = true;
			BindableChildren.Add(new KeyValuePair<string, object>("buildReport", _BuildReport));
		}
		
		/// <summary>
		/// The Unit response uses ReadVoid/WriteVoid, so only the request argument carries data on
		/// the wire.
		/// </summary>
		public RdHtmlReportBuilder() : this(
			new RdCall<RdHtmlReportBuilderArg, Unit>(RdHtmlReportBuilderArg.Read, RdHtmlReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid)
		) {}
		
		public override void Print(PrettyPrinter printer) {
			printer.Println("RdHtmlReportBuilder (");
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
		
		
		public static CtxReadDelegate<RdHtmlReportBuilder> Read = (SerializationCtx ctx, UnsafeReader reader) =>
		{
			// The id read here is reattached with WithId, so the rebuilt model keeps the identity
			// written by the other side.
			var id = RdId.Read(reader);
			var buildReport = RdCall<RdHtmlReportBuilderArg, Unit>.Read(ctx, reader, RdHtmlReportBuilderArg.Read, RdHtmlReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid);
			var _result = new RdHtmlReportBuilder(buildReport).WithId(id);
			return _result;
		};
		
		public static CtxWriteDelegate<RdHtmlReportBuilder> Write = (SerializationCtx ctx, UnsafeWriter writer, RdHtmlReportBuilder value) =>
		{
			value.RdId.Write(writer);
			RdCall<RdHtmlReportBuilderArg, Unit>.Write(ctx, writer, value._BuildReport);
		};
	}
}
