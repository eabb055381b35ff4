using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.UnityService.RdModel.Client
{
  /// <summary>
  /// The protocol between the IDE and the Unity coverage service: the service says when it is connected to the
  /// editor, and reports each raw snapshot and log file written and each alert of the profiler.
  /// </summary>
  public class DotCoverUnityServiceModel : RdExtBase
  {
    [NotNull] private readonly RdProperty<bool> _Connected;
    [NotNull] private readonly RdSignal<string> _SnapshotDone;
    [NotNull] private readonly RdSignal<string> _LogDone;
    [NotNull] private readonly RdSignal<AlertEvent> _Alert;

    [NotNull] public IViewableProperty<bool> Connected => _Connected;
    /// <summary>The index file of a raw snapshot.</summary>
    [NotNull] public ISignal<string> SnapshotDone => _SnapshotDone;
    [NotNull] public ISignal<string> LogDone => _LogDone;
    [NotNull] public ISignal<AlertEvent> Alert => _Alert;

    private DotCoverUnityServiceModel([NotNull] RdProperty<bool> connected, [NotNull] RdSignal<string> snapshotDone,
      [NotNull] RdSignal<string> logDone, [NotNull] RdSignal<AlertEvent> alert)
    {
      if (connected == null) throw new ArgumentNullException("connected");
      if (snapshotDone == null) throw new ArgumentNullException("snapshotDone");
      if (logDone == null) throw new ArgumentNullException("logDone");
      if (alert == null) throw new ArgumentNullException("alert");
      _Connected = connected;
      _SnapshotDone = snapshotDone;
      _LogDone = logDone;
      _Alert = alert;

      _Connected.OptimizeNested = true;
      BindableChildren.Add(new KeyValuePair<string, object>("connected", _Connected));
      BindableChildren.Add(new KeyValuePair<string, object>("snapshotDone", _SnapshotDone));
      BindableChildren.Add(new KeyValuePair<string, object>("logDone", _LogDone));
      BindableChildren.Add(new KeyValuePair<string, object>("alert", _Alert));
    }

    private DotCoverUnityServiceModel() : this(
      new RdProperty<bool>(Serializers.ReadBool, Serializers.WriteBool),
      new RdSignal<string>(Serializers.ReadString, Serializers.WriteString),
      new RdSignal<string>(Serializers.ReadString, Serializers.WriteString),
      new RdSignal<AlertEvent>(AlertEvent.Read, AlertEvent.Write)
    ) {}

    /// <summary>
    /// The model bound on this end of the protocol; both ends bind it under the same name.
    /// </summary>
    public DotCoverUnityServiceModel(Lifetime lifetime, [NotNull] IProtocol protocol) : this()
    {
      BindTopLevel(lifetime, protocol, "DotCoverUnityServiceModel");
    }

    public override void Print(PrettyPrinter printer)
    {
      printer.Println("DotCoverUnityServiceModel (");
      using (printer.IndentCookie())
      {
        printer.Print("connected = "); _Connected.PrintEx(printer); printer.Println();
        printer.Print("snapshotDone = "); _SnapshotDone.PrintEx(printer); printer.Println();
        printer.Print("logDone = "); _LogDone.PrintEx(printer); printer.Println();
        printer.Print("alert = "); _Alert.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
  }
}
