/*
 * Computes the display properties of an ordinary stack frame from the debugger's frame object,
 * branching on its frame type. IL frames get the method name with generic arguments, the enclosing
 * type and namespace, the module name and a source location from a sequence point. A method whose
 * symbols name a kickoff method is shown under that kickoff method and its declaring type. Native
 * frames report their instruction pointer in the hash slot, internal frames get a bracketed label
 * for known stub kinds, and every non-IL frame is External.
 */
#nullable enable

using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Metadata.Utils;
using JetBrains.Metadata.Utils.CodeTextWriter;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.Utils;
using Debugger.Common.CallStacks;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.UI.Interop;
using JetBrains.Util;
using SharpGen.Runtime;

namespace Mono.Debugging.Win32.CallStacks
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorStackFramePropertiesProvider : IStackFramePropertiesProvider<ICorDebugFrame>
  {
    private readonly CorDebuggerSession mySession;
    private readonly CorExternalCodeInfoProvider myExternalCodeInfoProvider;

    public CorStackFramePropertiesProvider(CorDebuggerSession session,
      CorExternalCodeInfoProvider externalCodeInfoProvider)
    {
      mySession = session;
      myExternalCodeInfoProvider = externalCodeInfoProvider;
    }

    public bool IsApplicable(IStackFrame<ICorDebugFrame> frame)
    {
      return frame is StackFrame<ICorDebugFrame>;
    }

    public IStackFrameProperties GetFrameProperties(IStackFrame<ICorDebugFrame> frame,
      FramePropertiesCalculationOptions options)
    {
      var corFrame = frame.Frame;
      // The frame index is forwarded so that sequence point lookup can tell whether this is the
      // top frame.
      return CreateFrameProperties(mySession, corFrame, frame.Index, options.CanGetDebugInfoFromHost,
        options.ForGetExternalReader);
    }

    private StackFrameProperties CreateFrameProperties(CorDebuggerSession session, ICorDebugFrame frame, int index,
                                                       bool canGetDebugInfoFromHost,
                                                       bool forceGetExternalReader = false)
    {
      var hash = 0u;
      IManagedSymbolUrl? url = null;
      var currentLineAddress = 0;
      var endLine = 0;
      var startColumn = 0;
      var endColumn = 0;
      // "[Unknown]" survives for IL frames whose module has no metadata and for internal stub
      // kinds not listed in the switch below.
      var text = "[Unknown]";
      var addressSpace = "";
      var assemblyName = "";
      var displayFunctionName = "";
      var namespace_ = "";
      var isFromUserCode = false;
      var isMoveNext = false;
      var origin = StackFrameOrigin.External;
      // Every frame kind built here leaves this as true.
      var viewFrameAsNative = true;
      var isAsyncMethod = false;
      var isNativeTransition = false;
      ICorDebugModule? module = null;
      ICorDebugFrameEx.TryGetFunctionToken(frame, out var functionToken);

      var corFrameType = ICorDebugFrameEx.GetFrameType(frame);
      var kind = StackFrameKind.Unknown;
      if (corFrameType == ICorDebugFrameEx.CorFrameType.ILFrame)
      {
        kind = StackFrameKind.IL;
        var corFunction = ICorDebugFrameEx.GetFunction(frame);
        var corModule = ICorDebugFunctionEx.GetModule(corFunction);
        assemblyName = ICorDebugModuleEx.GetName(corModule);
        // The token starts as the frame's own method and may be replaced by the kickoff method
        // token below.
        corFunction.GetToken(out var methodToken).AssertSucceeded("corFunction.GetToken(&mdMethodDef)");

        var metadata = session.GetMetadataForModule(corModule);
        if (metadata != null)
        {
          var reader = session.GetReaderForModule(corModule, canGetDebugInfoFromHost);
          if (reader != null)
          {
            var methodData = reader.GetMethod(methodToken);

            // When symbols link this method to a kickoff method, a real state-machine MoveNext
            // marks the frame async; any other such method counts as a transition and later gets
            // "()+MoveNext" appended. In both cases the displayed name comes from the kickoff
            // token.
            if (methodData?.KickoffMethod is { } kickoffMethod)
            {
              if (CorDebugUtil.IsStateMachineMoveNextMethod(corFunction, session))
                isAsyncMethod = true;
              else 
                isNativeTransition = true;
              
              methodToken = kickoffMethod;
            }
          }

          var methodWrapper = metadata.GetMethodFromToken(new MetadataToken(methodToken));
          // An unresolvable token aborts the whole properties calculation with an exception rather
          // than returning defaults.
          if (methodWrapper == null)
            throw new InvalidOperationException($"Method with token {methodToken} is not found in module {metadata}");

          var method = methodWrapper.Method;

          // Generic arguments come from the live frame, so the name shows the instantiation
          // actually running.
          var methodGenericTypes = session.Adapter.GetMethodGenericTypes(method, frame);
          text = FormatMethodWithGenericArguments(session, method, methodGenericTypes);
          if (isNativeTransition)
            text += "()+MoveNext";

          // add names of containing classes to match method token
          var enclosingType = CorMetadataUtil.GetMetadataType(session.Adapter.GetEnclosingTypeForILFrame(corFunction, frame),
                                                              session);
          // For async or transition frames, the enclosing type is the nested state machine class.
          // It is replaced by its declaring type, keeping all but the last
          // methodGenericTypes.Count arguments; for example, [T, U] with one method argument
          // leaves [T]. If there is no declaring type, only a warning is logged and the nested
          // type stays.
          if (isAsyncMethod || isNativeTransition)
          {
            if (enclosingType is IMetadataClassType enclosingClassType)
            {
              if (enclosingClassType.Type.DeclaringType == null)
                session.Logger.Warn($"Async function declaringType ({enclosingClassType.RenderToCSharp()}) has declaringType == null");
              else
              {
                var typeGenericArguments = enclosingType.GetGenericArgumentsForType();
                enclosingType = MetadataTypeFactory.CreateClassType(enclosingClassType.Type.DeclaringType,
                  typeGenericArguments.Take(typeGenericArguments.Length - methodGenericTypes.Count).ToArray());
              }
            }
          }
          addressSpace = enclosingType.RenderToCSharp(true);
          if (enclosingType is IMetadataClassType classType)
            namespace_ = classType.Type.NamespaceName;

          // Passes whether this is the top frame (index 0), together with the debug info options.
          var sequencePoint = FrameUtil.GetSequencePoint(frame, index == 0, session, canGetDebugInfoFromHost, true, forceGetExternalReader);
          if (sequencePoint != null)
          {
            currentLineAddress = sequencePoint.StartLine;
            startColumn = sequencePoint.StartColumn;
            endLine = sequencePoint.EndLine;
            endColumn = sequencePoint.EndColumn;
            url = sequencePoint.Document.Url;
            // For IL frames, hash is the sequence point's IL offset.
            hash = (uint)sequencePoint.Offset;

            module = ICorDebugFunctionEx.GetModule(ICorDebugFrameEx.GetFunction(frame));
            // Despite its name, this flag records whether the method carries
            // DebuggerHiddenAttribute, and it decides the origin together with the sequence point.
            isMoveNext = MetadataUtil.HasAttributeOfTypes(method, typeof(DebuggerHiddenAttribute));
            origin = FrameUtil.GetFrameOrigin(frame, sequencePoint, isMoveNext, myExternalCodeInfoProvider);
          }
        }
        // These two are set for every IL frame, whether or not metadata or a sequence point was
        // found.
        displayFunctionName = "Managed";
        isFromUserCode = true;
      }
      else if (corFrameType == ICorDebugFrameEx.CorFrameType.NativeFrame)
      {
        origin = StackFrameOrigin.External;
        ((ComObject)frame)
          .QueryInterface<ICorDebugNativeFrame>()
          .GetIP(out hash).AssertSucceeded("Com.QueryInteface<ICorDebugNativeFrame>(frame).GetIP(&address)");
        text = $"[Native frame]";
        displayFunctionName = "Native";
      }
      else if (corFrameType == ICorDebugFrameEx.CorFrameType.InternalFrame)
      {
        origin = StackFrameOrigin.External;
        CorDebugInternalFrameType internalFrameType = CorDebugInternalFrameType.STUBFRAME_NONE;
        ((ComObject)frame).QueryInterface<ICorDebugInternalFrame>()
          .GetFrameType(out internalFrameType)
          .AssertSucceeded("Com.QueryInteface<ICorDebugInternalFrame>(frame).GetFrameType(&internalFrameType)");
        // Internal frames of any stub kind not matched below keep the "[Unknown]" text.
        switch (internalFrameType)
        {
          case CorDebugInternalFrameType.STUBFRAME_M2U:
            text = "[Managed to Native Transition]";
            break;
          case CorDebugInternalFrameType.STUBFRAME_U2M:
            text = "[Native to Managed Transition]";
            break;
          case CorDebugInternalFrameType.STUBFRAME_LIGHTWEIGHT_FUNCTION:
            text = "[Lightweight Method Call]";
            break;
          case CorDebugInternalFrameType.STUBFRAME_APPDOMAIN_TRANSITION:
            text = "[Application Domain Transition]";
            break;
          case CorDebugInternalFrameType.STUBFRAME_FUNC_EVAL:
            text = "[Function Evaluation]";
            break;
        }
      }
      else
      {
        // Any other frame type gets only the External origin and the default text.
        origin = StackFrameOrigin.External;
      }

      var loc = new SourceLocation(text, url, currentLineAddress, startColumn, endLine, endColumn);
      return new StackFrameProperties(origin, loc, hash, displayFunctionName, isAsyncMethod, isMoveNext, isFromUserCode,
        assemblyName, text, addressSpace, namespace_, kind, viewFrameAsNative, functionToken);
    }

    /// <summary>
    /// Renders the name alone, or the name followed by angle-bracketed C# renderings of the generic
    /// arguments.
    /// </summary>
    private static string FormatMethodWithGenericArguments(CorDebuggerSession session,
       IMetadataMethod method, List<ICorDebugType> genericArguments)
    {
      if (genericArguments.IsEmpty())
        return ((IMetadataTypeMember)method).Name;

      return ((IMetadataTypeMember)method).Name + "<"
             + string.Join(", ", genericArguments.Select(type => CorMetadataUtil.GetMetadataType(type, session).RenderToCSharp()))
             + ">";
    }
  }
}
