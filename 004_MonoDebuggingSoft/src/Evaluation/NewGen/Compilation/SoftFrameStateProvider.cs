/*
 * Gathers what the expression compiler needs about the current soft-debugger frame: the module's
 * metadata and symbol reader, the method token, the IL offset, and the user objects an expression
 * may name. GetFrameState checks the module in order for a symbol reader, metadata and a PE
 * header. If any is absent, it writes a trace message and returns null. Otherwise it builds a
 * FrameStateForCompilation.
 */
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.ManagedSymbols;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen.Compilation;
using Mono.Debugger.Soft;
using System;
using System.Collections.Generic;

namespace Mono.Debugging.Soft.Evaluation.NewGen.Compilation
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftFrameStateProvider: ICompilationFrameStateProvider<SoftEvaluationContext>
  {
    readonly IUserObjects<SoftEvaluationContext, TypeMirror, Value> myUserObjects;
    public ILogger Logger { get; }

    public SoftFrameStateProvider(
      ILogger logger,
      IUserObjects<SoftEvaluationContext, TypeMirror, Value> userObjects)
    {
      myUserObjects = userObjects;
      Logger = logger;
    }
      
    public FrameStateForCompilation GetFrameState(SoftEvaluationContext ctx)
    {
      var method = ctx.Frame.Method;
      var module = method.DeclaringType.Module;
      var methodToken = method.MetadataToken;
      var ilOffset = ctx.Frame.ILOffset;

      var symbols = ctx.Session.AppDomainsManager.GetOrCreateModuleInfo(module).Reader;
      if (ReferenceEquals(symbols, null))
      {
        Logger.Trace("There is no symbol reader for module " + module.Name);
        return null;
      }

      var moduleMetadata = ctx.Session.MetadataStorage.GetModuleMetadata(module);
      if (ReferenceEquals(moduleMetadata, null))
      {
        Logger.Trace("There is no metadata for module " + module.Name);
        return null;
      }

      // Metadata without a PE header also yields null, since the method's local signature cannot
      // be detected then.
      if(!moduleMetadata.HasPeHeader)
      {
        Logger.Trace("Metadata of context module " + module.Name + 
          " doesn't contain PE header so we cannot detect local sig of the method");
        return null;
      }
      
      // The symbol method is looked up by the frame method's metadata token and passed on
      // unchecked.
      var symbolMethod = symbols.GetMethod((uint)method.MetadataToken);
      var userObjects = new List<UserObject>();
      // A name is skipped when its object is null or has no type. Each kept object records its own
      // Name, the lookup name, and the assembly-qualified name of its type after conversion to
      // metadata form.
      foreach (var userObjectName in myUserObjects.GetAllNames())
      {
        var userObject = myUserObjects.GetObject(userObjectName);
        if(ReferenceEquals(userObject, null))
          continue;
        var name = userObject.Name;
        if (ReferenceEquals(userObject.Type, null))
          continue;
        var metadataType = TypeMirrorUtil.ToMetadataType(userObject.Type, ctx);
        userObjects.Add(new UserObject(
          name, 
          userObjectName, 
          metadataType.AssemblyQualifiedName));
      }

      return new FrameStateForCompilation(
        moduleMetadata,
        methodToken,
        ilOffset,
        null,
        symbolMethod,
        symbols,
        userObjects,
        1);
    }
  }
}
