/*
 * Defines the data shared by the two ends of a protocol connection for one designed form. Four
 * payload values are set only at construction and travel with the model. Ten reactive members are
 * registered as bindable children so they carry traffic once the model is bound: properties hold a
 * latest value and signals fire one-shot messages. The public constructor builds fresh members,
 * while Read rebuilds them from the wire through the private constructor, and Write emits fields
 * in the order Read consumes them. Static delegates at the end serialize the field types that need
 * custom handling.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;
using JetBrains.Serialization;

namespace JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model
{
  /// <summary>
  /// One form open in the designer. The IDE sends the form (the designer part of its code as a serialized
  /// CodeDom compile unit), its .resx texts, a "Type|Assembly" cache of the types it uses, the handler methods
  /// its code has and the toolbox selection; it asks for the code back and gives a new form to show. The designer
  /// reports its state and errors, sends the edited form, and asks for event handlers to be made or shown.
  /// </summary>
  public class DesignerModel : RdBindableBase
  {
    [NotNull] private readonly RdProperty<string> _SelectedToolboxItem;
    [NotNull] private readonly RdSignal<Unit> _ClearToolboxSelection;
    [NotNull] private readonly RdSignal<bool> _RequestUpdate;
    [NotNull] private readonly RdSignal<byte[]> _ReloadSurface;
    [NotNull] private readonly RdProperty<ExternalDesignerState> _DesignerState;
    [NotNull] private readonly RdProperty<ExternalException> _ErrorMessage;
    [NotNull] private readonly RdProperty<string> _ProcessWindowId;
    [NotNull] private readonly RdSignal<DesignerUpdate> _UpdateDesignerInfo;
    [NotNull] private readonly RdSignal<EventHandlerInfo> _GenerateEventHandler;
    [NotNull] private readonly RdSignal<string> _ShowEventHandler;

    /// <summary>
    /// The setter is private and only the constructor assigns it, so the tree stays fixed for the
    /// model's life.
    /// </summary>
    [NotNull] public byte[] DesignerTree { get; private set; }
    [NotNull] public DesignerResourceFile[] FileResources { get; private set; }
    [NotNull] public string[] TypeToAssemblyCache { get; private set; }
    [NotNull] public EventHandlerInfo[] ExistingHandlers { get; private set; }

    /// <summary>The assembly-qualified name of the type selected in the IDE's toolbox; null for none.</summary>
    [NotNull] public IViewableProperty<string> SelectedToolboxItem => _SelectedToolboxItem;
    /// <summary>
    /// A signal with no payload: firing it is the whole message.
    /// </summary>
    [NotNull] public ISignal<Unit> ClearToolboxSelection => _ClearToolboxSelection;
    /// <summary>Asks for the code; true sends it even when the designer saw no change.</summary>
    [NotNull] public ISignal<bool> RequestUpdate => _RequestUpdate;
    /// <summary>
    /// Carries a new serialized form as raw bytes, through ReadByteArray and WriteByteArray below.
    /// </summary>
    [NotNull] public ISignal<byte[]> ReloadSurface => _ReloadSurface;
    /// <summary>
    /// A property, so a late subscriber still sees the latest state; the value is sent as the
    /// enum's int.
    /// </summary>
    [NotNull] public IViewableProperty<ExternalDesignerState> DesignerState => _DesignerState;
    /// <summary>
    /// Serialized through the nullable wrapper, so the property can hold null.
    /// </summary>
    [NotNull] public IViewableProperty<ExternalException> ErrorMessage => _ErrorMessage;
    /// <summary>The handle of the designer's window, for the IDE to embed.</summary>
    [NotNull] public IViewableProperty<string> ProcessWindowId => _ProcessWindowId;
    /// <summary>
    /// Each fire carries one DesignerUpdate, read and written by that type's own delegates.
    /// </summary>
    [NotNull] public ISignal<DesignerUpdate> UpdateDesignerInfo => _UpdateDesignerInfo;
    /// <summary>
    /// Each request carries one EventHandlerInfo, serialized by that type's own Read and Write.
    /// </summary>
    [NotNull] public ISignal<EventHandlerInfo> GenerateEventHandler => _GenerateEventHandler;
    /// <summary>The handler to show; empty for the form's code.</summary>
    [NotNull] public ISignal<string> ShowEventHandler => _ShowEventHandler;

    /// <summary>
    /// Shared by the public constructor and Read: it takes members that are already built, so the
    /// same path serves both a new model and one read from the wire.
    /// </summary>
    private DesignerModel([NotNull] byte[] designerTree, [NotNull] DesignerResourceFile[] fileResources,
      [NotNull] string[] typeToAssemblyCache, [NotNull] EventHandlerInfo[] existingHandlers,
      [NotNull] RdProperty<string> selectedToolboxItem, [NotNull] RdSignal<Unit> clearToolboxSelection,
      [NotNull] RdSignal<bool> requestUpdate, [NotNull] RdSignal<byte[]> reloadSurface,
      [NotNull] RdProperty<ExternalDesignerState> designerState, [NotNull] RdProperty<ExternalException> errorMessage,
      [NotNull] RdProperty<string> processWindowId, [NotNull] RdSignal<DesignerUpdate> updateDesignerInfo,
      [NotNull] RdSignal<EventHandlerInfo> generateEventHandler, [NotNull] RdSignal<string> showEventHandler)
    {
      // A null payload fails at once with the parameter's name, before any member is stored or
      // registered.
      if (designerTree == null) throw new ArgumentNullException("designerTree");
      if (fileResources == null) throw new ArgumentNullException("fileResources");
      if (typeToAssemblyCache == null) throw new ArgumentNullException("typeToAssemblyCache");
      if (existingHandlers == null) throw new ArgumentNullException("existingHandlers");
      DesignerTree = designerTree;
      FileResources = fileResources;
      TypeToAssemblyCache = typeToAssemblyCache;
      ExistingHandlers = existingHandlers;
      _SelectedToolboxItem = selectedToolboxItem;
      _ClearToolboxSelection = clearToolboxSelection;
      _RequestUpdate = requestUpdate;
      _ReloadSurface = reloadSurface;
      _DesignerState = designerState;
      _ErrorMessage = errorMessage;
      _ProcessWindowId = processWindowId;
      _UpdateDesignerInfo = updateDesignerInfo;
      _GenerateEventHandler = generateEventHandler;
      _ShowEventHandler = showEventHandler;

      // Registers each reactive member under a fixed key as a child of this model, so binding the
      // model binds them too; the four payloads are not children and are never bound.
      BindableChildren.Add(new KeyValuePair<string, object>("selectedToolboxItem", _SelectedToolboxItem));
      BindableChildren.Add(new KeyValuePair<string, object>("clearToolboxSelection", _ClearToolboxSelection));
      BindableChildren.Add(new KeyValuePair<string, object>("requestUpdate", _RequestUpdate));
      BindableChildren.Add(new KeyValuePair<string, object>("reloadSurface", _ReloadSurface));
      BindableChildren.Add(new KeyValuePair<string, object>("designerState", _DesignerState));
      BindableChildren.Add(new KeyValuePair<string, object>("errorMessage", _ErrorMessage));
      BindableChildren.Add(new KeyValuePair<string, object>("processWindowId", _ProcessWindowId));
      BindableChildren.Add(new KeyValuePair<string, object>("updateDesignerInfo", _UpdateDesignerInfo));
      BindableChildren.Add(new KeyValuePair<string, object>("generateEventHandler", _GenerateEventHandler));
      BindableChildren.Add(new KeyValuePair<string, object>("showEventHandler", _ShowEventHandler));
    }

    /// <summary>
    /// Builds a new model with fresh, unbound members. Each member gets the serializers for its
    /// value type, the same ones Read passes, so both ends encode values alike.
    /// </summary>
    public DesignerModel([NotNull] byte[] designerTree, [NotNull] DesignerResourceFile[] fileResources,
      [NotNull] string[] typeToAssemblyCache, [NotNull] EventHandlerInfo[] existingHandlers) : this(
      designerTree, fileResources, typeToAssemblyCache, existingHandlers,
      new RdProperty<string>(Serializers.ReadString, Serializers.WriteString),
      new RdSignal<Unit>(Serializers.ReadVoid, Serializers.WriteVoid),
      new RdSignal<bool>(Serializers.ReadBool, Serializers.WriteBool),
      new RdSignal<byte[]>(ReadByteArray, WriteByteArray),
      new RdProperty<ExternalDesignerState>(ReadExternalDesignerState, WriteExternalDesignerState),
      new RdProperty<ExternalException>(ReadExternalExceptionNullable, WriteExternalExceptionNullable),
      new RdProperty<string>(Serializers.ReadString, Serializers.WriteString),
      new RdSignal<DesignerUpdate>(DesignerUpdate.Read, DesignerUpdate.Write),
      new RdSignal<EventHandlerInfo>(EventHandlerInfo.Read, EventHandlerInfo.Write),
      new RdSignal<string>(Serializers.ReadString, Serializers.WriteString))
    {
    }

    /// <summary>
    /// Reads in a fixed order: the model's id, then the four payloads, then each reactive member in
    /// declaration order.
    /// </summary>
    public static CtxReadDelegate<DesignerModel> Read = (ctx, reader) =>
    {
      var id = RdId.Read(reader);
      var designerTree = reader.ReadByteArray();
      var fileResources = ReadDesignerResourceFileArray(ctx, reader);
      var typeToAssemblyCache = ReadStringArray(ctx, reader);
      var existingHandlers = ReadEventHandlerInfoArray(ctx, reader);
      var selectedToolboxItem = RdProperty<string>.Read(ctx, reader, Serializers.ReadString, Serializers.WriteString);
      var clearToolboxSelection = RdSignal<Unit>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid);
      var requestUpdate = RdSignal<bool>.Read(ctx, reader, Serializers.ReadBool, Serializers.WriteBool);
      // The ReloadSurface signal uses the same byte-array delegates as the DesignerTree payload.
      var reloadSurface = RdSignal<byte[]>.Read(ctx, reader, ReadByteArray, WriteByteArray);
      var designerState = RdProperty<ExternalDesignerState>.Read(ctx, reader, ReadExternalDesignerState, WriteExternalDesignerState);
      var errorMessage = RdProperty<ExternalException>.Read(ctx, reader, ReadExternalExceptionNullable, WriteExternalExceptionNullable);
      var processWindowId = RdProperty<string>.Read(ctx, reader, Serializers.ReadString, Serializers.WriteString);
      var updateDesignerInfo = RdSignal<DesignerUpdate>.Read(ctx, reader, DesignerUpdate.Read, DesignerUpdate.Write);
      var generateEventHandler = RdSignal<EventHandlerInfo>.Read(ctx, reader, EventHandlerInfo.Read, EventHandlerInfo.Write);
      var showEventHandler = RdSignal<string>.Read(ctx, reader, Serializers.ReadString, Serializers.WriteString);
      // WithId gives the new model the id read from the wire, so it lines up with its counterpart
      // on the other end.
      return new DesignerModel(designerTree, fileResources, typeToAssemblyCache, existingHandlers, selectedToolboxItem,
        clearToolboxSelection, requestUpdate, reloadSurface, designerState, errorMessage, processWindowId,
        updateDesignerInfo, generateEventHandler, showEventHandler).WithId(id);
    };

    public static CtxWriteDelegate<DesignerModel> Write = (ctx, writer, value) =>
    {
      // Must mirror Read field for field: adding, dropping or reordering a field on one side and
      // not the other misreads everything after it.
      value.RdId.Write(writer);
      // Written with the writer's byte-array overload and read back by ReadByteArray.
      writer.Write(value.DesignerTree);
      WriteDesignerResourceFileArray(ctx, writer, value.FileResources);
      WriteStringArray(ctx, writer, value.TypeToAssemblyCache);
      WriteEventHandlerInfoArray(ctx, writer, value.ExistingHandlers);
      RdProperty<string>.Write(ctx, writer, value._SelectedToolboxItem);
      RdSignal<Unit>.Write(ctx, writer, value._ClearToolboxSelection);
      RdSignal<bool>.Write(ctx, writer, value._RequestUpdate);
      RdSignal<byte[]>.Write(ctx, writer, value._ReloadSurface);
      RdProperty<ExternalDesignerState>.Write(ctx, writer, value._DesignerState);
      RdProperty<ExternalException>.Write(ctx, writer, value._ErrorMessage);
      RdProperty<string>.Write(ctx, writer, value._ProcessWindowId);
      RdSignal<DesignerUpdate>.Write(ctx, writer, value._UpdateDesignerInfo);
      RdSignal<EventHandlerInfo>.Write(ctx, writer, value._GenerateEventHandler);
      RdSignal<string>.Write(ctx, writer, value._ShowEventHandler);
    };

    /// <summary>
    /// Serializers for the model's field types; raw bytes pass straight through the reader's and
    /// writer's byte-array calls.
    /// </summary>
    public static CtxReadDelegate<byte[]> ReadByteArray = (ctx, reader) => reader.ReadByteArray();
    public static CtxWriteDelegate<byte[]> WriteByteArray = (ctx, writer, value) => writer.Write(value);
    /// <summary>
    /// The enum travels as its int value, so both ends must number its members alike; e.g. a member
    /// with value 2 is written as 2 and read back as whichever member has value 2.
    /// </summary>
    public static CtxReadDelegate<ExternalDesignerState> ReadExternalDesignerState = (ctx, reader) => (ExternalDesignerState) reader.ReadInt();
    public static CtxWriteDelegate<ExternalDesignerState> WriteExternalDesignerState = (ctx, writer, value) => writer.Write((int) value);
    /// <summary>
    /// NullableClass wraps ExternalException's serializers so that a null value can be written and
    /// read back.
    /// </summary>
    public static CtxReadDelegate<ExternalException> ReadExternalExceptionNullable = SerializersEx.NullableClass(ExternalException.Read);
    public static CtxWriteDelegate<ExternalException> WriteExternalExceptionNullable = SerializersEx.NullableClass(ExternalException.Write);
    /// <summary>
    /// Array builds a serializer for a whole array from the element serializer; e.g.
    /// WriteStringArray writes its elements with WriteString.
    /// </summary>
    public static CtxReadDelegate<DesignerResourceFile[]> ReadDesignerResourceFileArray = SerializersEx.Array(DesignerResourceFile.Read);
    public static CtxWriteDelegate<DesignerResourceFile[]> WriteDesignerResourceFileArray = SerializersEx.Array(DesignerResourceFile.Write);
    public static CtxReadDelegate<string[]> ReadStringArray = SerializersEx.Array(Serializers.ReadString);
    public static CtxWriteDelegate<string[]> WriteStringArray = SerializersEx.Array(Serializers.WriteString);
    public static CtxReadDelegate<EventHandlerInfo[]> ReadEventHandlerInfoArray = SerializersEx.Array(EventHandlerInfo.Read);
    public static CtxWriteDelegate<EventHandlerInfo[]> WriteEventHandlerInfoArray = SerializersEx.Array(EventHandlerInfo.Write);

    /// <summary>
    /// Prints the payloads and the four properties; the tree appears only as its byte count, and
    /// the six signals are left out.
    /// </summary>
    public override void Print(PrettyPrinter printer)
    {
      printer.Println("DesignerModel (");
      using (printer.IndentCookie())
      {
        // E.g. a 2048-byte tree prints as "2048 bytes" instead of its contents.
        printer.Print("designerTree = "); printer.Print(DesignerTree.Length + " bytes"); printer.Println();
        printer.Print("fileResources = "); FileResources.PrintEx(printer); printer.Println();
        printer.Print("typeToAssemblyCache = "); TypeToAssemblyCache.PrintEx(printer); printer.Println();
        printer.Print("existingHandlers = "); ExistingHandlers.PrintEx(printer); printer.Println();
        printer.Print("selectedToolboxItem = "); _SelectedToolboxItem.PrintEx(printer); printer.Println();
        printer.Print("designerState = "); _DesignerState.PrintEx(printer); printer.Println();
        printer.Print("errorMessage = "); _ErrorMessage.PrintEx(printer); printer.Println();
        printer.Print("processWindowId = "); _ProcessWindowId.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      // A single-line printer, so ToString gives the whole Print output on one line.
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
