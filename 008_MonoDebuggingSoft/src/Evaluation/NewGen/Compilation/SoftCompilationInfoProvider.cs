/*
 * Gathers what expression compilation needs about the paused frame: the module metadata, the
 * method token, the IL offset, the method symbols and symbol reader, and the user-defined objects
 * with their types. GetFrameInfo returns null after a trace message when the module has no symbol
 * reader, has no metadata, or has metadata without a PE header. GetTypeInfo pairs a type's module
 * metadata with its token and makes none of these checks.
 */
using System.Collections.Generic;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen.Compilation;
using Mono.Debugging.Soft.Breakpoints;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;

namespace Mono.Debugging.Soft.Evaluation.NewGen.Compilation
{
	[DebuggerSessionComponent(typeof(SoftDebuggerType))]
	public class SoftCompilationInfoProvider : ICompilationInfoProvider<SoftEvaluationContext, Mono.Debugger.Soft.TypeMirror>
	{
		private readonly IUserObjects<SoftEvaluationContext, Mono.Debugger.Soft.TypeMirror, Mono.Debugger.Soft.Value> myUserObjects;
		
		public ILogger Logger { get; }
		
		public SoftCompilationInfoProvider(ILogger logger, IUserObjects<SoftEvaluationContext, Mono.Debugger.Soft.TypeMirror, Mono.Debugger.Soft.Value> userObjects)
		{
			myUserObjects = userObjects;
			Logger = logger;
		}
  
		public MethodInfoForCompilation GetFrameInfo(SoftEvaluationContext ctx)
		{
			var method = ctx.Frame.Method;
			var module = method.DeclaringType.Module;
			var methodToken = method.MetadataToken;
			var ilOffset = ctx.Frame.ILOffset;

			var symbolReader = ctx.Session.AppDomainsManager.GetOrCreateModuleInfo(module).Reader;
			if (symbolReader == null)
			{
				Logger.Trace($"There is no symbol reader for module {module.Name}"); 
				return null;
			}

			var moduleMetadata = ctx.Session.MetadataStorage.GetModuleMetadata(module);
			if (moduleMetadata == null)
			{
				Logger.Trace($"There is no metadata for module {module.Name}"); 
				return null;
			}

			if (!moduleMetadata.IsFullAssembly)
			{
				Logger.Trace($"Metadata of context module {module.Name} doesn't contain PE header so we cannot detect local sig of the method"); 
				return null;
			}
			
			// methodSymbols may be null here, and it is passed on without a check.
			var methodSymbols = symbolReader.GetMethod((uint) method.MetadataToken);
			var objs = new List<UserObject>();
			// User objects with no object or no type are skipped. Each kept object records its own
			// name, the lookup name, and the assembly-qualified name of its type after conversion
			// to a metadata type.
			foreach (var name in myUserObjects.GetAllNames())
			{
				var objectReference = myUserObjects.GetObject(name);
				if (objectReference == null)
					continue;

				var objectName = objectReference.Name;
				var objectType = objectReference.Type;
				if (objectType == null)
					continue;

				var roslynType = objectType.ToMetadataType(ctx);
				objs.Add(new UserObject(objectName, name, roslynType.AssemblyQualifiedName));
			}
			
			return new MethodInfoForCompilation(moduleMetadata, methodToken, ilOffset,
				methodSymbols: methodSymbols, symbolReader: symbolReader, userObjects: objs);
		}

		public TypeInfoForCompilation GetTypeInfo(SoftEvaluationContext ctx, Mono.Debugger.Soft.TypeMirror type)
		{
			var module = type.Module;
			// The metadata result goes into TypeInfoForCompilation as it is, with no null check.
			var moduleMetadata = ctx.Session.MetadataStorage.GetModuleMetadata(module);
			return new TypeInfoForCompilation(moduleMetadata, type.MetadataToken);
		}
	}
}
