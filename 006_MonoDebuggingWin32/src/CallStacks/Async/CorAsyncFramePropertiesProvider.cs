/*
 * Builds display properties for an async stack frame, which stands for a suspended async method
 * rather than a live IL frame. From the frame's state-machine holder it finds the MoveNext method
 * and reads its async stepping data through the module's symbol reader. It resolves the kickoff
 * method for the displayed name, then maps the machine's current state to an await IL offset and
 * from there to a source sequence point. A missing kickoff token, module metadata or kickoff
 * method makes it return null. Any other gap leaves the defaults: an External frame with no source
 * location.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.CallStacks;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Utils;
using JetBrains.Metadata.Utils.CodeTextWriter;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Backend.CallStacks.Async;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.CallStacks.Async
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorAsyncFramePropertiesProvider : IStackFramePropertiesProvider<ICorDebugFrame>
  {
    private readonly CorExternalCodeInfoProvider myExternalCodeInfoProvider;
    public CorDebuggerSession Session { get; }

    public CorAsyncFramePropertiesProvider(CorDebuggerSession session, CorExternalCodeInfoProvider externalCodeInfoProvider)
    {
      Session = session;
      myExternalCodeInfoProvider = externalCodeInfoProvider;
    }

    /// <summary>
    /// Accepts only AsyncStackFrame instances, which is why GetFrameProperties can cast its
    /// argument without a type check.
    /// </summary>
    public bool IsApplicable(IStackFrame<ICorDebugFrame> frame)
    {
      return frame is AsyncStackFrame<ICorDebugFrame>;
    }
		
    public IStackFrameProperties? GetFrameProperties(IStackFrame<ICorDebugFrame> frame,
                                                     FramePropertiesCalculationOptions options)
    {
      var stackFrame = (AsyncStackFrame<ICorDebugFrame>)frame;
      
      // These defaults are what gets returned when the state machine type, MoveNext, the frame's
      // function or the async stepping data cannot be found.
      int line = 0;
      int endLine = 0;
      int startColumn = 0;
      int endColumn = 0;
      IManagedSymbolUrl? url = null;
      uint hash = 0;
      var func = "";
      var space = "";
      var name = "";
      var nameSpace = "";
      var debuggerModuleName = "";
      var origin = StackFrameOrigin.External;
      ICorDebugFrameEx.TryGetFunctionToken(frame.Frame, out var functionToken);
      
      var holder = ((AsyncStateMachineHolder<CorEvaluationContext, ICorDebugType, ICorValue>)stackFrame.AsyncStateMachineHolder);
      
      var stateMachineType = holder.StateMachine.Type;
      if (stateMachineType != null)
      {
        // Looks for method MoveNext from AsyncClass
        var moveNext = (CorMetadataUtil.GetMetadataType(stateMachineType, Session) as IMetadataClassType)?.Type.GetMethods().FirstOrDefault(candidateMethod => candidateMethod.Name == "MoveNext");
        if (moveNext != null)
        {
          // The module comes from the frame's own function, and the MoveNext token found in the
          // state machine type's metadata is looked up in this module's symbols and IL.
          var corFunction = ICorDebugFrameEx.GetFunctionSafe(frame.Frame);
          if (corFunction != null)
          {
            var siblingModule = ICorDebugFunctionEx.GetModule(corFunction);
            debuggerModuleName = ICorDebugModuleEx.GetName(siblingModule); 
            
            var reader = Session.GetReaderForModule(siblingModule, options.CanGetDebugInfoFromHost); //get reader

            var methodData = reader.GetMethod(moveNext.Token.Value);
            var asyncData = methodData?.AsyncMethodSteppingInformation;

            // Only a MoveNext whose symbols carry async stepping information is treated as an
            // async body; otherwise the defaults are returned.
            if (asyncData != null)
            {
              var kickoffMethod = methodData!.KickoffMethod;
              if (kickoffMethod == null) return null;
              
              var metadataAssembly = Session.GetMetadataForModule(siblingModule);
              if (metadataAssembly == null)
                return null;
              // The kickoff method, not MoveNext, supplies the name and generic arguments shown
              // for the frame.
              var method = metadataAssembly.GetMethodFromToken(new MetadataToken(kickoffMethod.Value)).Method;
              if (method == null)
                return null;

              // If the MoveNext IL cannot be read, the offset stays 0 and the location becomes the
              // sequence point for IL offset 0.
              var yieldOffset = 0;
              var kickoffMethodCodeOffset = ICorDebugFunctionEx.GetILCode(ICorDebugModuleEx.GetFunctionFromToken(siblingModule, moveNext.Token.Value));
              if (kickoffMethodCodeOffset != null)
                yieldOffset = AsyncUtils.GetAwaitILOffset(holder.State, asyncData, kickoffMethodCodeOffset);
              var sequencePoint = ManagedSymbolsUtil.GetSequencePoint(methodData, (uint)yieldOffset, isIL: true);
              if (sequencePoint != null)
              {
                line = sequencePoint.StartLine;
                startColumn = sequencePoint.StartColumn;
                endLine = sequencePoint.EndLine;
                endColumn = sequencePoint.EndColumn;
                url = sequencePoint.Document.Url;
                // For this frame, hash carries the sequence point's IL offset.
                hash = (uint)sequencePoint.Offset;
                
                // Hidden status is taken from the kickoff method and feeds the origin decision
                // together with the sequence point.
                var hidden = FrameUtil.IsDebuggerHidden(method, Session);
                origin = FrameUtil.GetFrameOrigin(frame.Frame, sequencePoint, hidden, myExternalCodeInfoProvider);
              }

              name = ((IMetadataTypeMember)method).Name;
              func = FormatMethodWithGenericArguments(Session, method, Session.Adapter.GetAsyncMethodGenericTypesFromStateMachine(method, holder.StateMachine.Value.Value));
              // The exact runtime type of the state machine is nested in the user's type and lists
              // that type's generic arguments before the method's. The last
              // method.GenericArguments.Length arguments are therefore dropped and the rest are
              // applied to the declaring type; for example, [int, string] for a method with one
              // type parameter gives the declaring type over [int].
              IMetadataType? userMetadataType = holder.StateMachine.Value.Value is { } stateMachineValue
                ? CorMetadataUtil.GetMetadataType(stateMachineValue.GetExactType(), Session)
                : null;
              if (userMetadataType is IMetadataClassType metadataClassType)
                userMetadataType = MetadataTypeFactory.CreateClassType(metadataClassType.Type.DeclaringType,
                  DropSuffix(userMetadataType.GetGenericArgumentsForType(),
                    method.GenericArguments.Length));
              
              
              space = userMetadataType.RenderToCSharp(true);
              if (userMetadataType is IMetadataClassType metadataClassTypeForNamespace)
                nameSpace = metadataClassTypeForNamespace.Type.NamespaceName;
            }
          }
        }
      }
      
      var loc = new SourceLocation(func, url, line, startColumn, endLine, endColumn);

      // Arguments follow the synchronous provider's order: empty display name, async true, hidden
      // false, user code true, IL kind, and not viewed as native.
      return new StackFrameProperties(origin, loc, hash, "", true, false, true, debuggerModuleName, func,
        space, nameSpace, StackFrameKind.IL, false, functionToken);
    }

    /// <summary>
    /// Returns the bare name when there are no generic arguments, otherwise a form such as
    /// Run&lt;int, string&gt; built from each argument's C# rendering.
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
    
    /// <summary>
    /// Returns a new array holding the first Length - suffixLength elements. For example, length 3
    /// with suffix 1 copies two elements, and suffix 0 copies all of them. A suffix larger than the
    /// array throws.
    /// </summary>
    private static T[] DropSuffix<T>(T[] array, int suffixLength)
    {
      if (suffixLength > array.Length)
        throw new ArgumentOutOfRangeException(nameof(suffixLength) + " should be less than or equal to Length");
      
      var result = new T[array.Length - suffixLength];
      Array.Copy(array, result, array.Length - suffixLength);
      return result;
    }
  }
}
