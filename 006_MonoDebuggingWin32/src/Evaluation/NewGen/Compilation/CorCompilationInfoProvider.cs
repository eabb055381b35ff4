/*
 * Collects what the expression compiler needs, using the CLR debugging API, about the current
 * frame or a given type. For a frame that is the module metadata, method token, IL position, local
 * signature token, version number, method symbol and typed user objects. Both methods return null
 * when the frame is not an IL frame. GetFrameInfo also returns null when the module has no
 * metadata or no symbol reader.
 */
#nullable enable
using System.Collections.Generic;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Metadata.Reader.API;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen.Compilation;
using Mono.Debugging.Win32.CorAppDomainsInfo;

namespace Mono.Debugging.Win32.Evaluation.NewGen.Compilation
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorCompilationInfoProvider :
    ICompilationInfoProvider<CorEvaluationContext, ICorDebugType>
  {
    private readonly ILogger myLogger;
    private readonly IUserObjects<CorEvaluationContext, ICorDebugType, ICorValue> myUserObjects;

    public CorCompilationInfoProvider(ILogger logger,
      IUserObjects<CorEvaluationContext, ICorDebugType, ICorValue> userObjects)
    {
      myLogger = logger;
      myUserObjects = userObjects;
    }

    public MethodInfoForCompilation? GetFrameInfo(CorEvaluationContext ctx)
    {
      // A frame that does not expose ICorDebugILFrame has no IL method to compile against, so null
      // is returned.
      var corIlFrame = ctx.Frame.QI<ICorDebugILFrame>();
      if (corIlFrame == null)
        return null;

      var corFunction = corIlFrame.GetFunction();
      var corModule = corFunction.GetModule();
      var module = ctx.Session.AppDomainsManager.GetOrCreateModuleInfo(corModule);
      var metadata = module.Metadata;
      if (metadata == null)
      {
        myLogger.Trace("There is no metadata for given module");
        return null;
      }

      // Failures of these COM queries go through AssertSucceeded rather than the null returns used
      // for missing metadata or symbols.
      var success = corFunction.GetToken(out var methodToken);
      success.AssertSucceeded("corDebugFunction.GetToken()");

      // Only the IL offset is used; the mapping result of GetIP is discarded.
      success = corIlFrame.GetIP(out var ip, out _);
      success.AssertSucceeded("frame.GetIP()");

      success = corFunction.GetLocalVarSigToken(out var mdSignatureToken);
      success.AssertSucceeded("corDebugFunction.GetLocalVarSigToken()");

      success = corFunction.GetCurrentVersionNumber(out var currentVersionNumber);
      success.AssertSucceeded("corDebugFunction.GetCurrentVersionNumber()");

      var symbolReader = ctx.Session.GetReaderForModule(corModule, false, false);
      if (symbolReader == null)
      {
        myLogger.Trace(string.Format("There is no symbol reader for module {0}", metadata.MetadataAssembly.AssemblyName));
        return null;
      }

      // The method symbol is not checked for null and is passed along as returned.
      var methodSymbol = symbolReader.GetMethod(methodToken);


      var userObjects = new List<UserObject>();
      // User objects that cannot be fetched, or that have no type, are skipped. Each one kept
      // carries its value name, its registered name and its type's assembly-qualified metadata
      // name.
      foreach (var name in myUserObjects.GetAllNames())
      {
        var userObject = myUserObjects.GetObject(name);
        if (userObject != null)
        {
          var valueName = userObject.Name;
          if (userObject.Type != null)
          {
            var metadataType = userObject.Type.GetMetadataType(ctx.Session);
            userObjects.Add(new UserObject(valueName, name, metadataType.AssemblyQualifiedName));
          }
        }
      }

      // The unsigned token, IP, signature token and version number are cast to int for the
      // compilation info.
      return new MethodInfoForCompilation(metadata, (int) methodToken, (int) ip, (int) mdSignatureToken, methodSymbol,
        symbolReader, userObjects,
        (int) currentVersionNumber);
    }


    public TypeInfoForCompilation? GetTypeInfo(
      CorEvaluationContext ctx,
      ICorDebugType type)
    {
      // The frame only has to be an IL frame here; the type's own module supplies the metadata.
      if (!ctx.Frame.Is<ICorDebugILFrame>(out var _))
        return null;

      var corModule = CorMetadataUtil.GetCorTypeModule(type, ctx);
      var module = ctx.Session.AppDomainsManager.GetOrCreateModuleInfo(corModule);
      var metadata = module.Metadata;

      // The class's type definition token, together with the module metadata, identifies the type
      // for the compiler.
      var success = type.UnwrapType().GetClass().GetToken(out var typeDef);
      success.AssertSucceeded("type.GetClass().GetToken()");

      return new TypeInfoForCompilation(metadata, (int) typeDef);
    }
  }
}
