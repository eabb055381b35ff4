/*
 * Remote model with one asynchronous call, buildReport, which takes an RdReportBuilderArg and
 * returns Unit, so only completion or failure comes back. Its shape matches the HTML report
 * builder except for the argument type. Both the public constructor and Read go through the
 * private constructor, which sets Async and registers the call under buildReport.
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
public class RdJsonReportBuilder : RdBindableBase {
  [NotNull] private readonly RdCall<RdReportBuilderArg, Unit> _BuildReport;
  
  [NotNull] public IRdEndpoint<RdReportBuilderArg, Unit> BuildReport => _BuildReport;
  
  /// <summary>
  /// Throws an ArgumentNullException on a null call before setting Async or registering it.
  /// </summary>
  private RdJsonReportBuilder([NotNull] RdCall<RdReportBuilderArg, Unit> buildReport) {
    if (buildReport == null) throw new ArgumentNullException("buildReport");
    _BuildReport = buildReport;
    
    _BuildReport.Async = true;
    
    BindableChildren.Add(new KeyValuePair<string, object>("buildReport", _BuildReport));
  }
  public RdJsonReportBuilder() : this(
    new RdCall<RdReportBuilderArg, Unit>(RdReportBuilderArg.Read, RdReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid)
  ) {}
  
  /// <summary>
  /// Reads the RdId and then the call, the same order Write uses; WithId then restores the
  /// identity.
  /// </summary>
  public static CtxReadDelegate<RdJsonReportBuilder> Read = (ctx, reader) => {
    var id = RdId.Read(reader);
    var buildReport = RdCall<RdReportBuilderArg, Unit>.Read(ctx, reader, RdReportBuilderArg.Read, RdReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid);
    var _res = new RdJsonReportBuilder(buildReport);
    _res.WithId(id);
    return _res;
  };
  
  
  public static CtxWriteDelegate<RdJsonReportBuilder> Write = (ctx, writer, value) => {
    value.RdId.Write(writer);
    RdCall<RdReportBuilderArg, Unit>.Write(ctx, writer, value._BuildReport);
    
  };
  
  /// <summary>
  /// Prints a header, the call on an indented line, then a closing parenthesis. ToString flattens
  /// this to one line.
  /// </summary>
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
}
}
