/*
 * Builds the namespaces imported when compiling an expression in the current function. It combines
 * the owning type's namespace, the method's imports from symbols and the namespace imports from
 * the evaluation options. The result is then narrowed to namespaces where the app domain has
 * extension methods.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Debugger.CorApi.ValueTypes;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation.NewGen.Compilation;

namespace Mono.Debugging.Win32.Evaluation.NewGen.Compilation
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorImportedNamespacesProvider : IImportedNamespacesProvider<CorEvaluationContext>
  {
    public IReadOnlyCollection<string> GetImports(CorEvaluationContext ctx)
    {
      var usedNamespaces = new HashSet<string>();

      var corFunction = ctx.Function;
      var methodInfo = corFunction.GetMethodInfo(ctx.Session);

      var rootNamespace = methodInfo.OwnerType.Type.NamespaceName;
      if (!StringUtil.IsEmpty(rootNamespace))
        usedNamespaces.Add(rootNamespace);

      var methodSymbol = corFunction.GetSymbolMethod(ctx.Session, false);
      // Without a method symbol, only the owning namespace is returned; the option imports and the
      // extension-method filter are skipped.
      if (methodSymbol == null)
        return usedNamespaces.ToArray();

      var importedNamespaces = methodSymbol.GetImports()
        .SelectNotNull(x => x.TargetNamespace);
      usedNamespaces.AddRange(importedNamespaces);

      var corModule = corFunction.GetModule();
      var corDomain = corModule.GetAssembly().GetAppDomain();
      var extensionMethodNamespaces =
        ctx.Session.MetadataStorage.GetExtensionMethodNamespacesForAppDomain(corDomain);


      // Because the intersection comes after the union, a namespace from any source survives only
      // if the app domain has extension methods in it; an empty extension set gives an empty
      // result.
      usedNamespaces.UnionWith(ctx.Options.NamespaceImports);
      // extensions methods evaluation is quite expensive, so filter namespaces
      usedNamespaces.IntersectWith(extensionMethodNamespaces);

      return usedNamespaces.ToArray();
    }
  }
}
