// Replacement of the Roslyn C# expression evaluator (Microsoft.CodeAnalysis.CSharp.ExpressionEvaluator.EvaluationContext)
// built on Roslyn's public API: an expression is compiled, in the context of a method at an IL offset (or of a type),
// into a static evaluation method whose IL reads the frame's arguments with ldarg and its locals with ldloc, as the
// debugger's IL interpreter expects. The method takes the context method's parameters ("this" first for an instance
// method) and declares the context method's locals first, in slot order, under their names from the symbols; their
// placeholder initialisation is removed from the emitted IL so the frame's values are read, not overwritten.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis.CSharp.Symbols;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Debugging;
using Microsoft.CodeAnalysis.ExpressionEvaluator;
using Microsoft.CodeAnalysis.PooledObjects;
using Microsoft.DiaSymReader;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;

namespace Microsoft.CodeAnalysis.CSharp.ExpressionEvaluator
{
  /// <summary>What the symbols of the context method are read through while its context is made.</summary>
  public sealed class CSharpEESymbolProvider
  {
    /// <summary>
    /// The symbol provider that CreateMethodContext hands to the debug-info function only carries
    /// the compilation and the method symbol. Roslyn's CSharpEESymbolProvider also decodes the
    /// types of locals and constants from signatures.
    /// </summary>
    internal CSharpEESymbolProvider(CSharpCompilation compilation, IMethodSymbol method)
    {
      Compilation = compilation;
      Method = method;
    }

    public CSharpCompilation Compilation { get; }
    public IMethodSymbol Method { get; }
  }

  public sealed class EvaluationContext : EvaluationContextBase
  {
    /// <summary>
    /// Roslyn's evaluator emits its evaluation type and method under these two names. Here they
    /// stay as constants only. CompileExpression emits and reports __EvaluationType (with its arity
    /// and the context type's namespace) and __Evaluate0, so a caller that looks for "&lt;&gt;x"
    /// and "&lt;&gt;m0" in the compiled image finds neither.
    /// </summary>
    public const string TypeName = "<>x";
    public const string MethodName = "<>m0";
    private const string GeneratedTypeName = "__EvaluationType";
    private const string GeneratedMethodName = "__Evaluate0";
    private const string UninitializedMethodName = "__Uninitialized";
    private const string ThisName = "@this";

    private readonly CSharpCompilation myCompilation;
    private readonly INamedTypeSymbol myType;
    private readonly IMethodSymbol myMethod;
    private readonly ImmutableArray<ITypeSymbol> myLocalTypes;
    private readonly ImmutableArray<string> myLocalNames;
    private readonly ImmutableArray<ImmutableArray<ImportRecord>> myImportGroups;

    private EvaluationContext(CSharpCompilation compilation, INamedTypeSymbol type, IMethodSymbol method, ImmutableArray<ITypeSymbol> localTypes,
      ImmutableArray<string> localNames, ImmutableArray<ImmutableArray<ImportRecord>> importGroups)
    {
      myCompilation = compilation;
      myType = type;
      myMethod = method;
      myLocalTypes = localTypes;
      myLocalNames = localNames;
      myImportGroups = importGroups;
    }

    /// <summary>A context for display strings of a type: the expression sees the object as "this".</summary>
    public static EvaluationContext CreateTypeContext(CSharpCompilation compilation, Guid moduleVersionId, int typeToken)
    {
      var module = compilation.GetModule(moduleVersionId) ?? throw new ArgumentException($"No module {moduleVersionId} among the references");
      var type = new MetadataSymbolResolver(compilation, module).GetType(typeToken) ?? throw new ArgumentException($"No type 0x{typeToken:X8} in module");
      return new EvaluationContext(compilation, type, null, ImmutableArray<ITypeSymbol>.Empty, ImmutableArray<string>.Empty,
        ImmutableArray<ImmutableArray<ImportRecord>>.Empty);
    }

    /// <summary>A context for a method at an IL offset, whose scopes and imports come from a native symbol reader.</summary>
    public static EvaluationContext CreateMethodContext(CSharpCompilation compilation, ISymUnmanagedReader symReader, Guid moduleVersionId, int methodToken,
      int methodVersion, int ilOffset, int localSignatureToken)
    {
      return CreateMethodContext(compilation, moduleVersionId, methodToken, methodVersion, ilOffset, localSignatureToken, provider =>
      {
        var allScopes = ArrayBuilder<ISymUnmanagedScope>.GetInstance();
        var containingScopes = ArrayBuilder<ISymUnmanagedScope>.GetInstance();
        var method = symReader.GetMethodByVersion(methodToken, methodVersion);
        if (method != null)
          PdbHelpers.GetAllScopes(method, allScopes, containingScopes, ilOffset, false);
        var imports = containingScopes.SelectMany(x => x.GetNamespaces()).Select(x => x.GetName())
          .Select(x => new ImportRecord(ImportTargetKind.Namespace, null, null, x.StartsWith("U") ? x.Substring(1) : x, null, null)).ToImmutableArray();
        return new MethodDebugInfo<TypeSymbol, LocalSymbol>(ImmutableArray<HoistedLocalScopeRecord>.Empty, ImmutableArray.Create(imports),
          ImmutableArray<ExternAliasRecord>.Empty, null, null, "", MetadataUtilities.GetLocalNames(containingScopes), ImmutableArray<LocalSymbol>.Empty,
          MethodContextReuseConstraints.CalculateReuseSpan(ilOffset, ILSpan.MaxValue,
            allScopes.Select(x => new ILSpan((uint) x.GetStartOffset(), (uint) x.GetEndOffset()))));
      });
    }

    /// <summary>A context for a method at an IL offset, whose scopes and imports the given function reads.</summary>
    public static EvaluationContext CreateMethodContext(CSharpCompilation compilation, Guid moduleVersionId, int methodToken, int methodVersion, int ilOffset,
      int localSignatureToken, Func<CSharpEESymbolProvider, MethodDebugInfo<TypeSymbol, LocalSymbol>> getMethodDebugInfo)
    {
      var module = compilation.GetModule(moduleVersionId) ?? throw new ArgumentException($"No module {moduleVersionId} among the references");
      var resolver = new MetadataSymbolResolver(compilation, module);
      var method = resolver.GetMethod((MethodDefinitionHandle) MetadataTokens.Handle(methodToken)) ??
                   throw new ArgumentException($"No method 0x{methodToken:X8} in module {moduleVersionId}");
      var debugInfo = getMethodDebugInfo(new CSharpEESymbolProvider(compilation, method));
      return new EvaluationContext(compilation, method.ContainingType, method, resolver.GetLocalTypes(localSignatureToken, method),
        debugInfo.LocalVariableNames.IsDefault ? ImmutableArray<string>.Empty : debugInfo.LocalVariableNames,
        debugInfo.ImportRecordGroups.IsDefault ? ImmutableArray<ImmutableArray<ImportRecord>>.Empty : debugInfo.ImportRecordGroups);
    }

    public override CompileResult CompileExpression(string expr, DkmEvaluationFlags compilationFlags, ImmutableArray<Alias> aliases, DiagnosticBag diagnostics,
      out ResultProperties resultProperties, object testData) =>
      CompileExpression(expr, compilationFlags, aliases, ImmutableArray<string>.Empty, diagnostics, out resultProperties, testData);

    public override CompileResult CompileExpression(string expr, DkmEvaluationFlags compilationFlags, ImmutableArray<Alias> aliases,
      ImmutableArray<string> additionalImports, DiagnosticBag diagnostics, out ResultProperties resultProperties, object testData)
    {
      resultProperties = default;
      var formatSpecifiers = SplitFormatSpecifiers(ref expr);
      expr = ReplaceAliases(expr, aliases.IsDefault ? ImmutableArray<Alias>.Empty : aliases);
      var expression = SyntaxFactory.ParseExpression(expr);
      var parseErrors = expression.GetDiagnostics().Where(x => x.Severity == DiagnosticSeverity.Error).ToArray();
      if (parseErrors.Length > 0 || expression.FullSpan.Length < expr.Length)
      {
        diagnostics.AddRange(parseErrors.Length > 0 ? parseErrors : new[] {Diagnostic.Create("CS1073", "Compiler", "Unexpected token", DiagnosticSeverity.Error,
          DiagnosticSeverity.Error, true, 0)});
        return null;
      }

      var localNames = GetLocalDeclarations();
      expression = BindMembersToThis(expression, localNames.Select(x => x.Name).Concat(GetParameters().Select(x => x.Name)));

      // The expression's type decides the evaluation method's return type; a void call makes a void method.
      var probe = Compile(additionalImports, localNames, "object", "return " + expression + ";", out var probeTree);
      var returnStatement = probeTree.GetRoot().DescendantNodes().OfType<ReturnStatementSyntax>().Last();
      var type = probe.GetSemanticModel(probeTree).GetTypeInfo(returnStatement.Expression).Type;
      var isVoid = type?.SpecialType == SpecialType.System_Void;
      var returnType = isVoid ? "void" : type == null || type.TypeKind == TypeKind.Error || type.IsAnonymousType ? "object" : Display(type);
      var compilation = Compile(additionalImports, localNames, returnType, isVoid ? expression + ";" : "return " + expression + ";", out _);

      using (var stream = new MemoryStream())
      {
        var result = compilation.Emit(stream);
        var errors = result.Diagnostics.Where(x => x.Severity == DiagnosticSeverity.Error).ToArray();
        if (!result.Success)
        {
          diagnostics.AddRange(errors.Length > 0 ? (IEnumerable<Diagnostic>) errors : result.Diagnostics);
          return null;
        }

        resultProperties = new ResultProperties(isVoid);
        var image = stream.ToArray();
        RemoveLocalInitialization(image, localNames.Count);
        return new CompileResult(image, GetGeneratedTypeMetadataName(), GeneratedMethodName, new ReadOnlyCollection<string>(formatSpecifiers));
      }
    }

    private string GetGeneratedTypeMetadataName()
    {
      var ns = myType.ContainingNamespace;
      var arity = AllTypeParameters().Length;
      var name = GeneratedTypeName + (arity > 0 ? "`" + arity : "");
      return ns == null || ns.IsGlobalNamespace ? name : ns.ToDisplayString() + "." + name;
    }

    private ImmutableArray<ITypeParameterSymbol> AllTypeParameters() => MetadataSymbolResolver.GetAllTypeParameters(myType);

    private sealed class LocalDeclaration
    {
      public LocalDeclaration(string name, ITypeSymbol type)
      {
        Name = name;
        Type = type;
      }

      public string Name { get; }
      public ITypeSymbol Type { get; }
    }

    /// <summary>The context method's locals, in slot order, under their names (or a slot name where they have none).</summary>
    private List<LocalDeclaration> GetLocalDeclarations()
    {
      var result = new List<LocalDeclaration>();
      var used = new HashSet<string>(GetParameters().Select(x => x.Name));
      for (var slot = 0; slot < myLocalTypes.Length; slot++)
      {
        var name = slot < myLocalNames.Length ? myLocalNames[slot] : null;
        if (name == null || !SyntaxFacts.IsValidIdentifier(name) || SyntaxFacts.GetKeywordKind(name) != SyntaxKind.None || !used.Add(name))
          name = "__slot" + slot;
        result.Add(new LocalDeclaration(name, myLocalTypes[slot]));
      }
      return result;
    }

    private IEnumerable<(string Name, ITypeSymbol Type, RefKind RefKind)> GetParameters()
    {
      if (myMethod == null || !myMethod.IsStatic)
        yield return (ThisName, myType, RefKind.None);
      if (myMethod == null) yield break;
      foreach (var parameter in myMethod.Parameters)
        yield return ("@" + parameter.Name, parameter.Type, parameter.RefKind);
    }

    private CSharpCompilation Compile(ImmutableArray<string> additionalImports, List<LocalDeclaration> locals, string returnType, string body, out SyntaxTree tree)
    {
      var source = new StringBuilder();
      foreach (var import in GetImports(additionalImports))
        source.AppendLine(import);
      var ns = myType.ContainingNamespace;
      var inNamespace = ns != null && !ns.IsGlobalNamespace;
      if (inNamespace)
        source.Append("namespace ").Append(ns.ToDisplayString()).AppendLine(" {");
      var typeParameters = AllTypeParameters();
      source.Append("internal static class ").Append(GeneratedTypeName)
        .Append(typeParameters.Length > 0 ? "<" + string.Join(", ", typeParameters.Select(x => x.Name)) + ">" : "").AppendLine(" {");
      source.Append("  internal static T ").Append(UninitializedMethodName).AppendLine("<T>() { return default(T); }");
      var methodTypeParameters = myMethod?.TypeParameters ?? ImmutableArray<ITypeParameterSymbol>.Empty;
      source.Append("  public static unsafe ").Append(returnType).Append(' ').Append(GeneratedMethodName)
        .Append(methodTypeParameters.Length > 0 ? "<" + string.Join(", ", methodTypeParameters.Select(x => x.Name)) + ">" : "")
        .Append('(').Append(string.Join(", ", GetParameters().Select(x => RefPrefix(x.RefKind) + Display(x.Type) + " " + x.Name))).AppendLine(") {");
      foreach (var local in locals)
        source.Append("    ").Append(Display(local.Type)).Append(' ').Append(local.Name).Append(" = ").Append(UninitializedMethodName)
          .Append('<').Append(Display(local.Type)).AppendLine(">();");
      source.Append("    ").AppendLine(body);
      source.AppendLine("  }").AppendLine("}");
      if (inNamespace) source.AppendLine("}");

      tree = SyntaxFactory.ParseSyntaxTree(source.ToString(), CSharpParseOptions.Default.WithLanguageVersion(LanguageVersion.Latest));
      var options = myCompilation.Options.WithOptimizationLevel(OptimizationLevel.Debug).WithAllowUnsafe(true);
      return myCompilation.WithOptions(options).AddSyntaxTrees(tree);
    }

    private static string RefPrefix(RefKind refKind) => refKind == RefKind.Ref ? "ref " : refKind == RefKind.Out ? "out " : refKind == RefKind.In ? "in " : "";

    private static string Display(ITypeSymbol type) => type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);

    /// <summary>The usings of the method's scopes and the additional ones, for namespaces and types that exist.</summary>
    private IEnumerable<string> GetImports(ImmutableArray<string> additionalImports)
    {
      var result = new List<string>();
      var records = myImportGroups.SelectMany(x => x)
        .Concat((additionalImports.IsDefault ? ImmutableArray<string>.Empty : additionalImports)
          .Select(x => new ImportRecord(ImportTargetKind.Namespace, null, null, x, null, null)));
      foreach (var record in records)
      {
        var target = record.TargetString;
        if (string.IsNullOrEmpty(target) || record.TargetKind != ImportTargetKind.Namespace && record.TargetKind != ImportTargetKind.Type) continue;
        if (!NamespaceExists(target) && myCompilation.GetTypeByMetadataName(target) == null) continue;
        var line = record.Alias != null ? $"using {record.Alias} = global::{target};" : NamespaceExists(target) ? $"using {target};" : $"using static global::{target};";
        if (!result.Contains(line)) result.Add(line);
      }
      return result;
    }

    private bool NamespaceExists(string name)
    {
      INamespaceSymbol ns = myCompilation.GlobalNamespace;
      foreach (var part in name.Split('.'))
      {
        ns = ns.GetNamespaceMembers().FirstOrDefault(x => x.Name == part);
        if (ns == null) return false;
      }
      return true;
    }

    /// <summary>
    /// The evaluation method is static, so "this" becomes its first parameter and a simple name that means a member of
    /// the context type (and no local or parameter) is qualified by "this" or by the type.
    /// </summary>
    private ExpressionSyntax BindMembersToThis(ExpressionSyntax expression, IEnumerable<string> variableNames)
    {
      var variables = new HashSet<string>(variableNames.Select(x => x.TrimStart('@')));
      var hasThis = myMethod == null || !myMethod.IsStatic;
      return (ExpressionSyntax) new ThisBinder(this, variables, hasThis).Visit(expression);
    }

    private ISymbol FindMember(string name)
    {
      for (var type = myType; type != null; type = type.BaseType)
      {
        var member = type.GetMembers(name).FirstOrDefault(x => x.Kind == SymbolKind.Field || x.Kind == SymbolKind.Property || x.Kind == SymbolKind.Method || x.Kind == SymbolKind.Event);
        if (member != null) return member;
      }
      for (var outer = myType.ContainingType; outer != null; outer = outer.ContainingType)
      {
        var member = outer.GetMembers(name).FirstOrDefault(x => x.IsStatic && x.Kind != SymbolKind.NamedType);
        if (member != null) return member;
      }
      return null;
    }

    private sealed class ThisBinder : CSharpSyntaxRewriter
    {
      private readonly EvaluationContext myContext;
      private readonly HashSet<string> myVariables;
      private readonly bool myHasThis;

      public ThisBinder(EvaluationContext context, HashSet<string> variables, bool hasThis)
      {
        myContext = context;
        myVariables = variables;
        myHasThis = hasThis;
      }

      public override SyntaxNode VisitThisExpression(ThisExpressionSyntax node) =>
        SyntaxFactory.IdentifierName(ThisName).WithTriviaFrom(node);

      public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
      {
        var name = node.Identifier.ValueText;
        if (myVariables.Contains(name) || IsQualifiedOrDeclared(node)) return node;
        var member = myContext.FindMember(name);
        if (member == null) return node;
        if (member.IsStatic)
          return SyntaxFactory.ParseExpression(Display(member.ContainingType) + "." + name).WithTriviaFrom(node);
        return myHasThis ? SyntaxFactory.ParseExpression(ThisName + "." + name).WithTriviaFrom(node) : node;
      }

      /// <summary>Names after a dot, named arguments, lambda parameters and declarations are left alone.</summary>
      private bool IsQualifiedOrDeclared(IdentifierNameSyntax node)
      {
        switch (node.Parent)
        {
          case MemberAccessExpressionSyntax access when access.Name == node: return true;
          case QualifiedNameSyntax qualified when qualified.Right == node: return true;
          case NameColonSyntax _: return true;
          case AliasQualifiedNameSyntax _: return true;
        }
        var name = node.Identifier.ValueText;
        return node.Ancestors().OfType<LambdaExpressionSyntax>().Any(lambda =>
          lambda is SimpleLambdaExpressionSyntax simple ? simple.Parameter.Identifier.ValueText == name :
          lambda is ParenthesizedLambdaExpressionSyntax parenthesized && parenthesized.ParameterList.Parameters.Any(x => x.Identifier.ValueText == name));
      }
    }

    /// <summary>"$name" aliases become calls that get the object by its alias, cast to its type.</summary>
    private static string ReplaceAliases(string expr, ImmutableArray<Alias> aliases)
    {
      foreach (var alias in aliases.OrderByDescending(x => x.Name.Length))
      {
        var typeName = alias.Type?.Split(',')[0].Replace('+', '.');
        var call = $"global::Microsoft.VisualStudio.Debugger.Clr.IntrinsicMethods.GetObjectByAlias(\"{alias.Name}\")";
        expr = Regex.Replace(expr, Regex.Escape(alias.Name) + @"(?![\w])", string.IsNullOrEmpty(typeName) ? call : $"(({typeName}){call})");
      }
      return expr;
    }

    /// <summary>Takes the trailing ", h", ", nq"... off the expression.</summary>
    private static List<string> SplitFormatSpecifiers(ref string expr)
    {
      var result = new List<string>();
      while (true)
      {
        var comma = LastTopLevelComma(expr);
        if (comma < 0) break;
        var specifier = expr.Substring(comma + 1).Trim();
        if (!Regex.IsMatch(specifier, @"^[A-Za-z]\w*$")) break;
        result.Insert(0, specifier);
        expr = expr.Substring(0, comma);
      }
      return result;
    }

    private static int LastTopLevelComma(string text)
    {
      var depth = 0;
      var inString = false;
      var last = -1;
      for (var i = 0; i < text.Length; i++)
      {
        var c = text[i];
        if (c == '"' && (i == 0 || text[i - 1] != '\\')) inString = !inString;
        if (inString) continue;
        if (c == '(' || c == '[' || c == '{' || c == '<') depth++;
        else if (c == ')' || c == ']' || c == '}' || c == '>') depth--;
        else if (c == ',' && depth == 0) last = i;
      }
      return last;
    }

    /// <summary>
    /// Turns "call __Uninitialized; stloc" at the start of the evaluation method into nops, for each declared local,
    /// so the frame's locals keep their values. The IL keeps its length, so no offset moves.
    /// </summary>
    private static void RemoveLocalInitialization(byte[] image, int localCount)
    {
      if (localCount == 0) return;
      using (var peReader = new PEReader(ImmutableArray.Create(image)))
      {
        var reader = peReader.GetMetadataReader();
        var method = reader.MethodDefinitions.Select(reader.GetMethodDefinition).First(x => reader.GetString(x.Name) == GeneratedMethodName);
        var rva = method.RelativeVirtualAddress;
        var section = peReader.PEHeaders.SectionHeaders.First(x => rva >= x.VirtualAddress && rva < x.VirtualAddress + Math.Max(x.VirtualSize, x.SizeOfRawData));
        var bodyOffset = section.PointerToRawData + (rva - section.VirtualAddress);
        var headerSize = (image[bodyOffset] & 0x3) == 0x2 ? 1 : (image[bodyOffset + 1] >> 4) * 4;
        var il = bodyOffset + headerSize;
        var codeSize = headerSize == 1 ? image[bodyOffset] >> 2 : BitConverter.ToInt32(image, bodyOffset + 4);
        var end = il + codeSize;
        var position = il;
        for (var removed = 0; removed < localCount && position < end; )
        {
          if (image[position] == 0x00)
          {
            position++;
            continue;
          }
          if (image[position] != 0x28) break;
          var callLength = 5;
          var storeLength = image[position + 5] >= 0x0A && image[position + 5] <= 0x0D ? 1 :
            image[position + 5] == 0x13 ? 2 : image[position + 5] == 0xFE && image[position + 6] == 0x0E ? 4 : 0;
          if (storeLength == 0) break;
          for (var i = 0; i < callLength + storeLength; i++)
            image[position + i] = 0x00;
          position += callLength + storeLength;
          removed++;
        }
      }
    }
  }
}
