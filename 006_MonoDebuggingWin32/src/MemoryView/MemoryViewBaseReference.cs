/*
 * Provides the common state and behaviour of values shown in a memory view: an address, a runtime
 * type ID and its layout. The constructor resolves the debugger type and its CLR-style name once,
 * and falls back to an address-based display name. Subclasses supply the presentation, the value
 * and the children. Child listing runs under a derived evaluation context that forbids calling
 * code in the debuggee. All write operations throw NotSupportedException.
 */
using System;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Reader.API;
using JetBrains.UI.Interop;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Win32.MemoryView
{
  public abstract class MemoryViewBaseReference : IObjectValueSource<CorEvaluationContext>
  {
    public abstract string GetPresentationValue();

    public abstract ObjectValue GetValue(ObjectPath path, IEvaluationOptions options);

    protected abstract ObjectValue[] OnGetChildren(ObjectPath path, int index, int count, CorEvaluationContext context);

    protected MemoryViewBaseReference(ulong address, string name, 
      IObjectValueSource<CorEvaluationContext> parentSource, CorEvaluationContext context, CorObjectAdaptor adaptor, ICorDebugProcess5 process, COR_TYPEID typeId, COR_TYPE_LAYOUT layout, ulong objectSize)
    {
      ICorDebugType type;
      // Resolves the type from its runtime ID. TypeName is formatted from this type's metadata.
      HResultsEx.AssertSucceeded(process.GetTypeForTypeID(typeId, out type), "GetTypeForTypeID failed");
      
      Address = address;
      ParentSource = parentSource;
      Context = context;
      Adaptor = adaptor;
      Session = adaptor.Session;
      Process = process;
      Type = type;
      TypeName = type.GetMetadataType(Session).FormatTypeNameClrStyle();
      TypeId = typeId;
      Layout = layout;
      ObjectSize = objectSize;
      // Assigned last because GetDefaultPresentation reads Address and ObjectSize, which must
      // already be set.
      Name = name ?? GetDefaultPresentation();
    }

    public ulong Address { get; }
    public IDebuggerHierarchicalObject ParentSource { get; }
    public CorEvaluationContext Context { get; }
    public CorObjectAdaptor Adaptor { get; }
    public ICorDebugProcess5 Process { get; }
    public ICorDebugType Type { get; }
    public string TypeName { get; }
    public COR_TYPEID TypeId { get; }
    public COR_TYPE_LAYOUT Layout { get; }
    public ulong ObjectSize { get; }
    public string Name { get; }
    
    public CorDebuggerSession Session { get; }
    
    public ObjectValue[] GetChildren(ObjectPath path, int index, int count, IEvaluationOptions options)
    {
      // Children are always produced under the restricted context, whatever options the caller
      // passes.
      CorEvaluationContext ctx = GetChildrenContext(options);
      return OnGetChildren(path, index, count, ctx);
    }
    
    public ValuePresentation SetValue(ObjectPath path, string value, IEvaluationOptions options)
    {
      throw new NotSupportedException();
    }

    public IRawValue GetRawValue(ObjectPath path, IEvaluationOptions options)
    {
      throw new NotSupportedException();
    }

    public void SetRawValue(ObjectPath path, IRawValue value, IEvaluationOptions options)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Explicit interface member that exposes the typed Context through the non-generic interface.
    /// </summary>
    IEvaluationContext IObjectValueSource.Context => Context;

    private CorEvaluationContext GetChildrenContext(IEvaluationOptions options)
    {
      // Takes the caller's options first, then overrides specific settings on top of them.
      var ctx = (CorEvaluationContext) Context.WithOptions(options);
      return ctx.WithModifiedOptions(evaluationOptions =>
      {
        // A null options argument keeps the existing timeout but still disables invocation.
        if (options != null)
          evaluationOptions.EvaluationTimeout = options.MemberEvaluationTimeout;
        // Expanding raw memory must not run code in the debuggee, so target invoke and method
        // evaluation are both turned off.
        evaluationOptions.AllowTargetInvoke = false;
        evaluationOptions.AllowMethodEvaluation = false;
        evaluationOptions.AllowMethodEvaluation = false;
      });
    }
    
    protected string GetDefaultPresentation()
    {
      // Address as 16 lowercase hex digits, with the size added if known. Address 0x1000 and 24
      // bytes give "@0x0000000000001000 (24 bytes)".
      if (ObjectSize > 0)
        return $"@0x{Address:x16} ({ObjectSize} bytes)";
      return $"@0x{Address:x16}";
    }

    /// <summary>
    /// Reads 4 bytes at Address + offset directly into the local variable through its pointer. The
    /// count of bytes read is discarded.
    /// </summary>
    protected unsafe uint ReadUintParameterAtAddress(int offset)
    {
      uint result = 0;
      ulong address = Address + (ulong)offset;
      HResultsEx.AssertSucceeded(Session.CorProcess.ReadMemory(address, 4, (IntPtr)(&result), out _), "ReadMemory");
      return result;
    }
  }
}
