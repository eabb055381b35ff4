/*
 * Client-side protocol model holding one call, BuildReport, which takes an RdReportBuilderArg and
 * answers with Unit. The private constructor marks the call async and registers it as a bindable
 * child. The public constructor creates the call from the argument serializers. Read restores both
 * the model's RdId and the call from the wire, in the order Write emits them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using JetBrains.Collections;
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
using JetBrains.Threading;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  /// <summary>
  /// Protocol model for requests that build reports with TeamCity format on protocol client
  /// </summary>
  public class RdTeamCityReportBuilder : RdBindableBase
  {
    /// <summary>
    /// The Unit result is serialized with ReadVoid and WriteVoid, so a response carries no payload.
    /// </summary>
    [NotNull] private readonly RdCall<RdReportBuilderArg, Unit> _BuildReport;
    
    [NotNull] public IRdCall<RdReportBuilderArg, Unit> BuildReport => _BuildReport;
    
    private RdTeamCityReportBuilder([NotNull] RdCall<RdReportBuilderArg, Unit> buildReport)
    {
      _BuildReport = buildReport ?? throw new ArgumentNullException(nameof(buildReport));
      // ValueCanBeNull is left unset here because the result type is Unit.
      _BuildReport.Async = true;
      BindableChildren.Add(new KeyValuePair<string, object>("buildReport", _BuildReport));
    }
    public RdTeamCityReportBuilder() : this(
      new RdCall<RdReportBuilderArg, Unit>(RdReportBuilderArg.Read, RdReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid)
    )
    {}
    
    public override void Print(PrettyPrinter printer)
    {
      printer.Println("RdTeamCityReportBuilder (");
      using (printer.IndentCookie())
      {
        printer.Print("buildReport = "); _BuildReport.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    public static CtxReadDelegate<RdTeamCityReportBuilder> Read = (ctx, reader) =>
    {
      var id = RdId.Read(reader);
      var buildReport = RdCall<RdReportBuilderArg, Unit>.Read(ctx, reader, RdReportBuilderArg.Read, RdReportBuilderArg.Write, Serializers.ReadVoid, Serializers.WriteVoid);
      // WithId assigns the id that was read first, so the rebuilt model keeps the sender's id.
      var res = new RdTeamCityReportBuilder(buildReport).WithId(id);
      return res;
    };

    public static CtxWriteDelegate<RdTeamCityReportBuilder> Write = (ctx, writer, value) =>
    {
      value.RdId.Write(writer);
      // Only the id and the call are written, and a reader must consume them in this order.
      RdCall<RdReportBuilderArg, Unit>.Write(ctx, writer, value._BuildReport);
    };
  }
}
