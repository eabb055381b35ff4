/*
 * Builds the namespace imports for compiling an expression in the context's function. The owning
 * type's namespace, the symbol-level import targets and the options' NamespaceImports are
 * combined, and then only those the app domain lists as holding extension methods are kept.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen.Compilation;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Win32.Evaluation.NewGen.Compilation
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorImportedNamespacesProvider : IImportedNamespacesProvider<CorEvaluationContext>
  {
    public IReadOnlyCollection<string> GetImports(CorEvaluationContext ctx)
    {
      var imports = new HashSet<string>();

      var function = ctx.Function;
      MethodSpecification methodInfo = function.GetMethodInfo(ctx.Session);
      string methodNamespace = methodInfo.OwnerType.Type.NamespaceName;
      if (!methodNamespace.IsEmpty())
        imports.Add(methodNamespace);

      var symbolMethod = function.GetSymbolMethod(ctx.Session);
      // Without a symbol method, the result is only the owning namespace, if any, and it is
      // returned before the extension-method filter.
      if (symbolMethod == null)
        return imports.ToArray();

      var importAliasesNamespaces = symbolMethod.GetImports(null)
        .SelectNotNull(import => import.TargetNamespace);
      imports.AddRange(importAliasesNamespaces);

      ICorDebugModule module = function.GetModule();
      ICorDebugAppDomain appDomain = module.GetAssembly().GetAppDomain();

      var extensionMethodNamespaces = ctx.Session.MetadataStorage.GetExtensionMethodNamespacesForAppDomain(appDomain);
      
      imports.UnionWith(ctx.Options.NamespaceImports);
      // For example, imports {A, B} and extension namespaces {B, C} leave {B}.
      imports.IntersectWith(extensionMethodNamespaces);
      
      return imports.ToArray();
    }
  }
}
