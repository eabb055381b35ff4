using System.Collections.Generic;
using System.Linq;
using Debugger.Common.CallStacks;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Tools;

namespace Mono.Debugging.Evaluation.TypeResolution
{
  /// <summary>
  /// Resolves a type name written in an expression to the full name of a type, as C# would from the paused method:
  /// nested in its type and the types around it, in its namespace and the enclosing ones, then through the method's
  /// imports. The back end decides when its metadata can't answer and the external (IDE) resolver is asked instead.
  /// </summary>
  public abstract class EvaluatorTypeResolver<TContext, TType, TValue> : IEvaluatorTypeResolver<TContext>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    private readonly IMetadataTools<IMetadataTypeInfo, IMetadataMethod> myTools;
    private readonly IRuntimeMetadataTools<TContext, TType, TValue, IMetadataMethod> myRuntimeTools;
    private readonly IExternalTypeResolver myTypeResolver;

    protected EvaluatorTypeResolver([NotNull] IMetadataTools<IMetadataTypeInfo, IMetadataMethod> tools,
      [NotNull] IRuntimeMetadataTools<TContext, TType, TValue, IMetadataMethod> runtimeTools,
      [NotNull] IExternalTypeResolver typeResolver, [NotNull] ILogger logger)
    {
      myTools = tools;
      myRuntimeTools = runtimeTools;
      myTypeResolver = typeResolver;
      Logger = logger;
    }

    protected ILogger Logger { get; }

    /// <summary>Whether this context must be answered by the external resolver (no usable symbols or metadata).</summary>
    protected abstract bool NeedUseExternalResolver([NotNull] TContext context);

    public string Resolve(TContext ctx, string identifier, SourceLocation location)
    {
      if (NeedUseExternalResolver(ctx))
        return myTypeResolver.ResolveType(identifier, location);

      var method = myRuntimeTools.GetCurrentMetadataMethod(ctx);
      if (method == null)
        return myTypeResolver.ResolveType(identifier, location);

      var imports = myRuntimeTools.GetAvailableImports(ctx).Select(x => x.TargetNamespace).Where(x => !string.IsNullOrEmpty(x));
      var resolved = GetCandidates(method, identifier, imports).FirstOrDefault(x => myTools.TypeIsAvailable(x, method));
      if (resolved == null)
        Logger.Trace($"Type '{identifier}' is not found from {method.DeclaringType?.FullyQualifiedName}::{method.Name}");
      return resolved;
    }

    /// <summary>The full names the identifier may stand for from the method, in C# lookup order.</summary>
    [NotNull]
    public IEnumerable<string> GetCandidates([NotNull] IMetadataMethod method, [NotNull] string identifier, [NotNull] IEnumerable<string> importedNamespaces)
    {
      var name = ToMetadataName(identifier);
      for (var type = myTools.GetDeclaringType(method); type != null; type = myTools.GetDeclaringType(type))
        yield return myTools.GetFullyQualifiedName(type) + "+" + name.Replace('.', '+');

      var ns = myTools.GetDeclaringType(method) is { } owner ? OutermostType(owner).NamespaceName : "";
      for (; !string.IsNullOrEmpty(ns); ns = ns.Contains('.') ? ns.Substring(0, ns.LastIndexOf('.')) : null)
        yield return ns + "." + name;
      yield return name;

      foreach (var import in importedNamespaces.Distinct())
        yield return import + "." + name;
    }

    private IMetadataTypeInfo OutermostType(IMetadataTypeInfo type)
    {
      while (myTools.GetDeclaringType(type) is { } outer) type = outer;
      return type;
    }

    /// <summary>"List&lt;int&gt;" names List`1: the type arguments are dropped and their count appended.</summary>
    [NotNull]
    public static string ToMetadataName([NotNull] string identifier)
    {
      var open = identifier.IndexOf('<');
      if (open < 0) return identifier.Trim();
      int depth = 0, arity = 1;
      for (var i = open; i < identifier.Length; i++)
      {
        var c = identifier[i];
        if (c == '<') depth++;
        else if (c == '>') depth--;
        else if (c == ',' && depth == 1) arity++;
      }
      return identifier.Substring(0, open).Trim() + "`" + arity;
    }
  }
}
