using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model
{
  /// <summary>
  /// The root of the protocol between the IDE and the designer process: the project's environment, the open
  /// designers by id, and the process-wide requests of either side.
  /// </summary>
  public class WinFormsProcessModel : RdExtBase
  {
    [NotNull] private readonly RdProperty<WinFormsDesignerEnvironmentModel> _Environment =
      new RdProperty<WinFormsDesignerEnvironmentModel>(WinFormsDesignerEnvironmentModel.Read, WinFormsDesignerEnvironmentModel.Write);
    [NotNull] private readonly RdMap<int, DesignerModel> _ActiveDesigners =
      new RdMap<int, DesignerModel>(Serializers.ReadInt, Serializers.WriteInt, DesignerModel.Read, DesignerModel.Write);
    [NotNull] private readonly RdSignal<Unit> _ExitProcess = new RdSignal<Unit>(Serializers.ReadVoid, Serializers.WriteVoid);
    [NotNull] private readonly RdSignal<Unit> _ProcessInitialized = new RdSignal<Unit>(Serializers.ReadVoid, Serializers.WriteVoid);
    [NotNull] private readonly RdSignal<ProjectResourceItem> _AddProjectResourceItem =
      new RdSignal<ProjectResourceItem>(ProjectResourceItem.Read, ProjectResourceItem.Write);
    [NotNull] private readonly RdSignal<FilePath> _ReferenceAssembly = new RdSignal<FilePath>(FilePath.Read, FilePath.Write);

    [NotNull] public IViewableProperty<WinFormsDesignerEnvironmentModel> Environment => _Environment;
    [NotNull] public IViewableMap<int, DesignerModel> ActiveDesigners => _ActiveDesigners;
    [NotNull] public ISignal<Unit> ExitProcess => _ExitProcess;
    [NotNull] public ISignal<Unit> ProcessInitialized => _ProcessInitialized;
    /// <summary>An image imported in the designer, for the IDE to add to a project resource file.</summary>
    [NotNull] public ISignal<ProjectResourceItem> AddProjectResourceItem => _AddProjectResourceItem;
    /// <summary>An assembly the form now uses, for the IDE to reference from the project.</summary>
    [NotNull] public ISignal<FilePath> ReferenceAssembly => _ReferenceAssembly;

    private WinFormsProcessModel()
    {
      BindableChildren.Add(new KeyValuePair<string, object>("environment", _Environment));
      BindableChildren.Add(new KeyValuePair<string, object>("activeDesigners", _ActiveDesigners));
      BindableChildren.Add(new KeyValuePair<string, object>("exitProcess", _ExitProcess));
      BindableChildren.Add(new KeyValuePair<string, object>("processInitialized", _ProcessInitialized));
      BindableChildren.Add(new KeyValuePair<string, object>("addProjectResourceItem", _AddProjectResourceItem));
      BindableChildren.Add(new KeyValuePair<string, object>("referenceAssembly", _ReferenceAssembly));
    }

    /// <summary>Both sides bind the model under its name, so the ids of its members agree.</summary>
    public WinFormsProcessModel(Lifetime lifetime, [NotNull] IProtocol protocol) : this()
    {
      BindTopLevel(lifetime, protocol, "WinFormsProcessModel");
    }

    public override void Print(PrettyPrinter printer)
    {
      printer.Println("WinFormsProcessModel (");
      using (printer.IndentCookie())
      {
        printer.Print("environment = "); _Environment.PrintEx(printer); printer.Println();
        printer.Print("activeDesigners = "); _ActiveDesigners.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
