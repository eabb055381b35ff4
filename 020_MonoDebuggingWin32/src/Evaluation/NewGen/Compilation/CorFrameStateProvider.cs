/*
 * Gathers from the current IL frame what the expression compiler needs about the stopped method:
 * module metadata, method token, IL offset, local signature token, method version, symbol reader
 * and symbol method. It also adds the user-defined objects, each with its type's
 * assembly-qualified name. The result is null when the frame is not an IL frame, when the module
 * has no metadata, or when no symbol reader is available; each of these cases is traced rather
 * than thrown.
 */
using System.Collections.Generic;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Reader.API;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen.Compilation;

namespace Mono.Debugging.Win32.Evaluation.NewGen.Compilation
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorFrameStateProvider : ICompilationFrameStateProvider<CorEvaluationContext>
  {
    private readonly ILogger myLogger;
    private readonly IUserObjects<CorEvaluationContext, ICorDebugType, ICorValue> myUserObjects;

    public CorFrameStateProvider(ILogger logger,
      IUserObjects<CorEvaluationContext, ICorDebugType, ICorValue> userObjects)
    {
      myLogger = logger;
      myUserObjects = userObjects;
    }

    public unsafe FrameStateForCompilation GetFrameState(CorEvaluationContext ctx)
    {
      if (!(ctx.Frame is ICorDebugILFrame frame))
        return null;

      var corDebugFunction = frame.GetFunction();
      
      var module = corDebugFunction.GetModule();

      var metadataStorage = ctx.Session.MetadataStorage;
      var moduleMetadata = metadataStorage.GetModuleMetadata(module);
      if (moduleMetadata == null)
      {
        myLogger.Trace("There is no metadata for given module");
        return null;
      }

      uint methodDefToken;
      corDebugFunction.GetToken(&methodDefToken)
        .AssertSucceeded("corDebugFunction.GetToken()");

      uint ilOffset;
      CorDebugMappingResult mappingResult;
      frame.GetIP(&ilOffset, &mappingResult)
        .AssertSucceeded("frame.GetIP()");

      uint localVarSigToken;
      corDebugFunction.GetLocalVarSigToken(&localVarSigToken)
        .AssertSucceeded("corDebugFunction.GetLocalVarSigToken()");
      
      uint versionNumber;
      corDebugFunction.GetCurrentVersionNumber(&versionNumber)
        .AssertSucceeded("corDebugFunction.GetCurrentVersionNumber()");

      var symbolReader = ctx.Session.GetReaderForModule(module, true);
      if (symbolReader == null)
      {
        myLogger.Trace($"There is no symbol reader for module {moduleMetadata.MetadataAssembly.AssemblyName}");
        return null;
      }
      
      // The method definition token read above selects the symbol method in this reader.
      var symbolMethod = symbolReader.GetMethod(methodDefToken);

      List<UserObject> userObjList = new List<UserObject>();
      // Names with no object or no debug type are skipped, so the list can be shorter than the
      // name list.
      foreach (string name in myUserObjects.GetAllNames())
      {
        var userObj = myUserObjects.GetObject(name);
        if (userObj != null)
        {
          var userTypeName = userObj.Name;
          
          var corDebugType = userObj.Type;
          if (corDebugType == null)
            continue;
          
          // Only the type's assembly-qualified name is stored, not the debug type itself.
          var metadataType = CorMetadataUtil.GetMetadataType(corDebugType, ctx.Session);

          userObjList.Add(new UserObject(userTypeName, name, metadataType.AssemblyQualifiedName));
        }
      }

      // The unsigned tokens, offset and version are cast to int; the local signature token is
      // passed as a nullable that always has a value here.
      return new FrameStateForCompilation(moduleMetadata, (int) methodDefToken, (int) ilOffset,
        (int?) localVarSigToken,
        symbolMethod, symbolReader, userObjList, (int) versionNumber);
    }
  }
}
