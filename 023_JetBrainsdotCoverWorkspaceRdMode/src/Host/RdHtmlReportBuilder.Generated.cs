/*
 * Remote model exposing one asynchronous call, buildReport, which takes an RdHtmlReportBuilderArg
 * and returns Unit, so the caller only learns of completion or failure. All construction goes
 * through the private constructor, which marks the call Async and registers it under the name
 * buildReport. Read and Write move the RdId followed by the call.
 */
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Rd.Util;
using JetBrains.Serialization;
using System;
using System.Collections.Generic;

namespace JetBrains.dotCover.Workspace.RdModel.Host {
public class RdHtmlReportBuilder : RdBindableBase {
  [NotNull] private readonly RdCall<RdHtmlReportBuilderArg, Unit> _BuildReport;
  
  [NotNull] public IRdEndpoint<RdHtmlReportBuilderArg, Unit> BuildReport => _BuildReport;
  
  /// <summary>
  /// Throws an ArgumentNullException on a null call before anything is configured.
  /// </summary>
  private RdHtmlReportBuilder([NotNull] RdCall<RdHtmlReportBuilderArg, Unit> buildReport) {
    if (buildReport == null) throw new ArgumentNullException("buildReport");
    _BuildReport = buildReport;
    
    _BuildReport.Async = true;
    
    BindableChildren.Add(new KeyValuePair<string, object>("buildReport", _BuildReport));
  }
  /// <summary>
  /// The response uses ReadVoid/WriteVoid, so no payload travels back.
  /// </summary>
  public RdHtmlReportBuilder() : this(
    new RdCall<RdHtmlReportBuilderArg, Unit>(RdHtmlReportBuilderArg.Read, RdHtmlReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid)
  ) {}
  
  public static CtxReadDelegate<RdHtmlReportBuilder> Read = (ctx, reader) => {
    var id = RdId.Read(reader);
    var buildReport = RdCall<RdHtmlReportBuilderArg, Unit>.Read(ctx, reader, RdHtmlReportBuilderArg.Read, RdHtmlReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid);
    var _res = new RdHtmlReportBuilder(buildReport);
    // Reapplies the RdId read first, so the rebuilt model keeps the identity it was written with.
    _res.WithId(id);
    return _res;
  };
  
  
  public static CtxWriteDelegate<RdHtmlReportBuilder> Write = (ctx, writer, value) => {
    value.RdId.Write(writer);
    RdCall<RdHtmlReportBuilderArg, Unit>.Write(ctx, writer, value._BuildReport);
    
  };
  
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
}
}
