/*
 * Compiles C# expressions for a debugger into small assemblies, using the Roslyn expression
 * evaluator against the debuggee's metadata references. CompileExpression and CompileDisplayString
 * both hand a callback to DoCompileExpression. DoCompileExpression builds a fresh
 * CSharpCompilation from the deduplicated references and runs the callback. When the first error
 * is CS0433, it removes conflicting references and tries again. A method context either gets the
 * unmanaged symbol reader or debug info that CreateMethodDebugInfo assembles from managed symbols.
 * CanCompile only checks that at least one usable reference exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.ExpressionEvaluator;
using Microsoft.CodeAnalysis.CSharp.Symbols;
using Microsoft.CodeAnalysis.CSharp.Symbols.Metadata.PE;
using Microsoft.CodeAnalysis.Debugging;
using Microsoft.CodeAnalysis.ExpressionEvaluator;
using Microsoft.CodeAnalysis.PooledObjects;
using Microsoft.DiaSymReader;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Roslyn.Utilities;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.ManagedSymbols.SymReader;
using Debugger.Common.Utils;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Evaluation.NewGen.Compilation.Roslyn;
using Mono.Debugging.Evaluation.NewGen.Compilation.Roslyn.Impl;
using SyntaxFactory = Microsoft.CodeAnalysis.CSharp.SyntaxFactory;
using CSharpEvaluationContext = Microsoft.CodeAnalysis.CSharp.ExpressionEvaluator.EvaluationContext;

namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
	/// <summary>
	/// Generic over the evaluation context type, so the reference and namespace providers receive
	/// the same context the caller passes in.
	/// </summary>
	[DebuggerSessionComponent(typeof(DebuggerType))]
	public class CSharpExpressionCompiler<TContext> : IDebuggerExpressionCompiler<TContext> where TContext : EvaluationContext {
		/// <summary>
		/// Shared by every ParseSyntaxTree call, so the stub trees and the generated attribute tree
		/// are all parsed at the latest language version.
		/// </summary>
		private static readonly CSharpParseOptions ourCSharpParseOptions = CSharpParseOptions.Default.WithLanguageVersion(LanguageVersion.Latest);
		/// <summary>
		/// Stub declarations added to every compilation, so expressions can bind calls to these
		/// intrinsic methods by name. The method bodies are placeholders that return null.
		/// </summary>
		private static readonly SyntaxTree Intrinsics = ParseSyntaxTree(@"
			namespace Microsoft.VisualStudio.Debugger.Clr
			{
				public static class IntrinsicMethods
				{
					public static System.Exception GetException() { return null; }
					public static System.Exception GetStowedException() { return null; }
			
					public static object GetObjectAtAddress(ulong address) { return null; }
			
					public static object GetReturnValue(int index) { return null; }
					
					//TODO: investigate
					//		CreateVariable
					public static object GetObjectByAlias(string name) {return null;}
					
					//TODO: investigate
					// GetVariableAddress
				}
			}");

		// Needed as a workaround for non-public internal access for method invoke which is done in Microsoft Visual Studio
		// https://docs.microsoft.com/en-us/dotnet/api/system.runtime.compilerservices.ignoresaccesschecksto?view=netframework-4.8

		private static readonly SyntaxTree IgnoresAccessChecks = ParseSyntaxTree(@"
			namespace System.Runtime.CompilerServices
			{
			    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
			    public class IgnoresAccessChecksToAttribute : Attribute
			    {
			        public IgnoresAccessChecksToAttribute(string assemblyName)
			        {
			            AssemblyName = assemblyName;
			        }
			
			        public string AssemblyName { get; }
			    }
			}");

		private readonly ILogger myLogger;
		private readonly IRoslynReferencesProvider<TContext> myReferencesProvider;
		private readonly IImportedNamespacesProvider<TContext> myNamespacesProvider;

		/// <summary>
		/// Stores the injected logger and providers. The providers are queried again on every
		/// compile, so no references or imports are cached here.
		/// </summary>
		public CSharpExpressionCompiler(ILogger logger, 
			IRoslynReferencesProvider<TContext> referencesProvider,
			IImportedNamespacesProvider<TContext> namespacesProvider)
		{
			myLogger = logger;
			myReferencesProvider = referencesProvider;
			myNamespacesProvider = namespacesProvider;
		}

		public bool CanCompile(TContext context)
		{
			// The query is lazy; both the trace loop and Any below enumerate it.
			var metadataReferencesForRoslyn = PrepareReferences(context);

			if (myLogger.IsTraceEnabled()) {
				var stringBuilder = new StringBuilder("Roslyn references:\n");
				
				foreach (var metadataReferenceForRoslyn in metadataReferencesForRoslyn) {
					stringBuilder.AppendLine("\t{0}", metadataReferenceForRoslyn.Reference.Display);
				}

				stringBuilder.AppendLine();
				myLogger.Trace(stringBuilder.ToString());
			}
			

			// False when the provider yields only empty references or none at all.
			return metadataReferencesForRoslyn.Any();
		}
		
		public ICompilationResult CompileExpression(TContext ctx, MethodInfoForCompilation methodInfo, string exp) {
			return DoCompileExpression(ctx, (compilation, diagnosticBag) => {
					// The MVID identifies the debuggee module inside the compilation. Method and
					// type lookups below are resolved relative to that module.
					var mvid = methodInfo.Module.MetadataAssembly.Mvid;

					var module = compilation.GetModule(mvid);

					// When the caller has no local signature token, it is read from the method
					// body in the module's metadata.
					var localSigToken = methodInfo.LocalSigToken ?? GetLocalSigToken(module, methodInfo.MethodToken);
					var methodHandle = (MethodDefinitionHandle) MetadataTokens.Handle(methodInfo.MethodToken);


					var sourceMethod = compilation.GetSourceMethod(mvid, methodHandle);

					var symUnmanagedReader = methodInfo.SymbolReader.TryGetUnmanagedReader<ISymUnmanagedReader>();
					EvaluationContextBase evaluationContext;

					// Two ways to build the method context: Roslyn reads the PDB through the
					// unmanaged reader, or it calls back into CreateMethodDebugInfo with managed
					// symbol data.
					if (symUnmanagedReader != null) {
						myLogger.Trace("Passing unmanaged reader to Roslyn");

						evaluationContext = CSharpEvaluationContext.CreateMethodContext(
							compilation,
							symUnmanagedReader,
							mvid,
							methodInfo.MethodToken,
							methodInfo.MethodVersion,
							methodInfo.ILOffset,
							localSigToken);

					} else {
						myLogger.Trace("Unmanaged reader is null, passing simple symbols to Roslyn");

						evaluationContext = CSharpEvaluationContext.CreateMethodContext(
							compilation,
							mvid,
							methodInfo.MethodToken,
							methodInfo.MethodVersion,
							methodInfo.ILOffset,
							localSigToken,
							provider => CreateMethodDebugInfo(ctx, provider, methodInfo.SymbolMethod, sourceMethod, methodInfo.ILOffset));
					}

                    // Each user object becomes an ObjectId alias, so the expression can refer to
                    // it by its Name.
                    var aliases = new List<Alias>(methodInfo.UserObjects.Count);

					foreach (var userObject in methodInfo.UserObjects) {
						aliases.Add(new Alias(DkmClrAliasKind.ObjectId, userObject.Name, userObject.FullName, userObject.Type, Guid.Empty, null));
					}

					// Blank or whitespace-only imports are dropped before they reach Roslyn.
					return CompileExpressionWithRetrying(exp, evaluationContext,
						ctx.Options.NamespaceImports.Where(import => !string.IsNullOrWhiteSpace(import)).ToImmutableArray(),
						aliases.ToImmutableArray(), diagnosticBag, maxRetryingCount: 5);
				});
		}
		
		/// <summary>
		/// Retries the same compile after any exception. With maxRetryingCount 5, the failures at
		/// counts 0 through 5 are logged as warnings and retried. The seventh consecutive failure,
		/// where 5 &lt; 6, is logged as an error and rethrown.
		/// </summary>
		private CompileResult CompileExpressionWithRetrying(string exp, EvaluationContextBase evaluationContext, ImmutableArray<string> additionalImports, ImmutableArray<Alias> aliases, DiagnosticBag diagnosticBag, int maxRetryingCount) {
			int retryingCount = 0;
			while (true) {
				try {
					var compileResult = evaluationContext.CompileExpression(exp,
						DkmEvaluationFlags.TreatAsExpression,
						aliases,
						additionalImports,
						diagnosticBag,
						out var resultProperties,
						null);

					return compileResult;
				} catch (Exception e) {
					// The post-increment compares the old count, so the limit allows one more
					// attempt than maxRetryingCount.
					if (maxRetryingCount < retryingCount++) {
						myLogger.Error(e, $"Failed to compile expression: {exp}");
						throw;
					} else {
						myLogger.Warn(
							$"Failed to compile expression: {exp}, Try to recompile. Retrying count = {retryingCount}, Max retrying count = {maxRetryingCount}");
					}
				}
			}
		}

		/// <summary>
		/// Binds the expression inside the type given by TypeToken, with no aliases and no retry
		/// loop.
		/// </summary>
		public ICompilationResult CompileDisplayString(TContext ctx, TypeInfoForCompilation typeInfoForCompilation, string exp) {
			return DoCompileExpression(ctx, (compilation, diagnosticBag) => {
					var evaluationContext = CSharpEvaluationContext.CreateTypeContext(
						compilation,
						typeInfoForCompilation.Module.MetadataAssembly.Mvid,
						typeInfoForCompilation.TypeToken);

					return evaluationContext.CompileExpression(exp,
						DkmEvaluationFlags.TreatAsExpression,
						ImmutableArray<Alias>.Empty,
						diagnosticBag,
						out var resultProperties,
						null);
				});
		}

		/// <summary>
		/// Runs the callback against a compilation and turns the outcome into SuccessResult or
		/// FailedResult. The reference list is materialized once, so TryFixAmbiguousReferences can
		/// swap it for a shorter one between iterations.
		/// </summary>
		private ICompilationResult DoCompileExpression(TContext ctx,
			Func<CSharpCompilation, DiagnosticBag, CompileResult> compileResultProvider) {
			DiagnosticBag diagnosticBag;
			var metadataReferencesForRoslyn = PrepareReferences(ctx).ToIReadOnlyList();

			Diagnostic errorDiag;
			do {
				// A new compilation is built on each pass, because the reference set may have
				// changed.
				var compilation = GetCompilation(metadataReferencesForRoslyn.Select(x => x.Reference));

				diagnosticBag = DiagnosticBag.GetInstance();
				var compileResult = compileResultProvider(compilation, diagnosticBag);

				// Warnings alone do not block success; only error-severity diagnostics do.
				if (!diagnosticBag.HasAnyErrors())
					return new SuccessResult(compileResult.Assembly, compileResult.MethodName, compileResult.TypeName, compileResult.FormatSpecifiers);

				// Only the first error drives the ambiguity fix and the failure message.
				errorDiag = diagnosticBag.ToReadOnlyAndFree().First(x => x.Severity == DiagnosticSeverity.Error);
			} while (TryFixAmbiguousReferences(ctx, errorDiag, ref metadataReferencesForRoslyn));

			myLogger.Trace("Compilation errors: {0}", diagnosticBag);

			return new FailedResult(errorDiag.GetMessage());
		}

		/// <summary>
		/// Handles only CS0433, a type found in more than one referenced assembly. The assembly
		/// symbols named in the diagnostic's arguments are the conflicting ones.
		/// </summary>
		private bool TryFixAmbiguousReferences([NotNull] TContext context, [NotNull] Diagnostic diagnostic, [NotNull] ref IReadOnlyList<MetadataReferenceForRoslyn> references) {
			var id = diagnostic.Id;
			if (id == "CS0433") {
				var ambiguousReferences = diagnostic.Arguments.OfType<IAssemblySymbol>().Select(x => x.Identity).ToArray();

				if (ambiguousReferences.IsNullOrEmpty())
					return false;

				var staticIdentities = myReferencesProvider.GetStaticReferences(context, out var currentProcessReference)
					.SelectNotNull(x => x.Identity)
					.ToJetHashSet();
				if (staticIdentities.IsNullOrEmpty())
					return false;

				var currentAssemblyIdentity = currentProcessReference.Identity;
				var shouldNotFilterAllAmbiguous = !ambiguousReferences.Contains(currentAssemblyIdentity);

				// A candidate is kept if it is the current process's assembly, if it is not among
				// the conflicting assemblies, or if it is a static reference and the current
				// assembly is not itself in conflict. Example: conflicting A and B, static set
				// {A}, current C: A is kept and B is dropped. If the current assembly is A, then B
				// is dropped even if B is static.
				var newReferences = references
					.Where(candidate => candidate.Identity == currentAssemblyIdentity ||
						!ambiguousReferences.Contains(candidate.Identity) ||
						(shouldNotFilterAllAmbiguous && staticIdentities.Contains(candidate.Identity)))
					.ToArray();

				// Reports progress only when something was removed, which is what lets
				// DoCompileExpression stop looping.
				if (newReferences.Length != references.Count) {
					references = newReferences;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Resolves the method's local variable signature from its IL body in the module metadata
		/// and returns it as a metadata token.
		/// </summary>
		private static int GetLocalSigToken(IModuleSymbol module, int methodHandle) {
			var metadata = module.GetMetadata();
			var methodBody = metadata.Module.GetMethodBodyOrThrow((MethodDefinitionHandle)MetadataTokens.EntityHandle(methodHandle));
			var handle = methodBody.LocalSignature;
			return MetadataTokens.GetToken(metadata.MetadataReader, handle);
		}
		
		/// <summary>
		/// Builds Roslyn's method debug info from managed symbols when no unmanaged reader exists.
		/// It gathers hoisted state-machine scopes, import groups, local names from the scopes that
		/// contain ilOffset, and the span where the context can be reused.
		/// </summary>
		private MethodDebugInfo<TypeSymbol, LocalSymbol> CreateMethodDebugInfo(
			TContext ctx,
			CSharpEESymbolProvider provider,
			[CanBeNull] IManagedSymbolMethod symbolMethod,
			PEMethodSymbol sourceMethod,
			int ilOffset,
			bool isVbMethod = false) {

			// When the method or its scope data is absent, the result is an empty array rather
			// than null.
			var hoistedLocalScopes = symbolMethod?.StateMachineHoistedLocalScopes?.Scopes?.WhereNotNull().SelectAsArray(scope => new HoistedLocalScopeRecord(scope.StartOffset, scope.Length)) ?? ImmutableArray<HoistedLocalScopeRecord>.Empty;

			var allScopes = ArrayBuilder<ISymUnmanagedScope>.GetInstance();
			var containingScopes = ArrayBuilder<ISymUnmanagedScope>.GetInstance();
			var importStringGroups = ArrayBuilder<ImmutableArray<ImportRecord>>.GetInstance();

			List<ImportRecord> currentImports = new List<ImportRecord>();

			var namespacesImports = myNamespacesProvider.GetImports(ctx);
			
			// Namespaces from the provider come first, and the method's own imports follow.
			currentImports.AddRange(namespacesImports.Select(ns => new ImportRecord(ImportTargetKind.Namespace, null, null, ns, null, null)).ToImmutableArray());

			if (symbolMethod != null) {
				var imports = symbolMethod?.GetImports();
				currentImports.AddRange(imports.Select(import => {
					// Every method import is recorded as a namespace import. A missing target
					// namespace becomes an empty string.
					var kind = ImportTargetKind.Namespace;
					var ns = import.TargetNamespace ?? "";

					return new ImportRecord(kind, import.Alias, null, ns, null, null);
				}).ToImmutableArray());
			}

			// There's always an implicit {namespace} block surrounding the outermost
			// explicit block.  Blocks at the same nesting level have separate lists
			// of usings (i.e. it is not inherited).  In VB, the implicit {namespace}
			// can also include Imports statements.
			for (var containingNamespace = sourceMethod.ContainingType.ContainingNamespace;
				containingNamespace != null;
				containingNamespace = containingNamespace.ContainingNamespace) {
				if (containingNamespace.IsGlobalNamespace) {
					break; // global namespace handled below
				}
				// One empty group per enclosing non-global namespace. For a type in namespace A.B,
				// that is two empty groups, so the collected imports form the last group, at
				// global level.
				importStringGroups.Add(ImmutableArray<ImportRecord>.Empty);
			}

			importStringGroups.Add(currentImports.ToImmutableArray());
			
			// Without a symbol method, allScopes and containingScopes stay empty. Local names and
			// the reuse span are then computed from no scopes.
			if (symbolMethod != null) {
				var managedSymReaderMethod = new ManagedMethodAdapter(symbolMethod);

				// Similar to DiaMethoddata::createFromNative, except that native version has 
				// a dummy root scope for local methods.
				PdbHelpers.GetAllScopes(managedSymReaderMethod, allScopes, containingScopes, ilOffset, isVbMethod);
			}
			
			// Passes isVbMethod as the end-inclusive flag, so VB scope ends are shifted by one.
			var reuseSpan = GetReuseSpan(allScopes, ilOffset, isVbMethod);

			var localNames = MetadataUtilities.GetLocalNames(containingScopes);

			var debugInfo = new MethodDebugInfo<TypeSymbol, LocalSymbol>(
				hoistedLocalScopes,
				importStringGroups.ToImmutable(),
				ImmutableArray<ExternAliasRecord>.Empty,
				null,
				null,
				"",
				localNames,
				ImmutableArray<LocalSymbol>.Empty,
				reuseSpan);

			return debugInfo;
		}
		
		/// <summary>
		/// Converts each scope to an IL span and lets Roslyn compute the reuse span around
		/// ilOffset, starting from the full range. With isEndInclusive, a scope 0x10..0x20 becomes
		/// the span 0x10 to 0x21.
		/// </summary>
		private static ILSpan GetReuseSpan(ArrayBuilder<ISymUnmanagedScope> scopes, int ilOffset, bool isEndInclusive) {
			return MethodContextReuseConstraints.CalculateReuseSpan(ilOffset, ILSpan.MaxValue, scopes.Select(scope => new ILSpan(
					(uint) scope.GetStartOffset(), 
					(uint) (scope.GetEndOffset() + (isEndInclusive ? 1 : 0))
				))
			);
		}

		/// <summary>
		/// Keeps the first reference for each identity and drops empty references. Later steps
		/// compare identities, so duplicates would otherwise compete.
		/// </summary>
		private IEnumerable<MetadataReferenceForRoslyn> PrepareReferences(TContext ctx) {
			return myReferencesProvider.GetReferences(ctx)
				.Distinct(x => x.Identity)
				.Where(x => !x.IsEmpty);
		}

		/// <summary>
		/// The constructor's Debug optimization is overridden to Release. Importing all metadata
		/// and ignoring accessibility let expressions reach non-public members. Newer reference
		/// versions supersede lower ones, and obsolete checks are suppressed.
		/// </summary>
		private static CSharpCompilation GetCompilation(IEnumerable<PortableExecutableReference> metadataReferencesForRoslyn) {
			var nullableContextOptions = NullableContextOptions.Disable;
			var warningLevel = 4;
			IEnumerable<KeyValuePair<string, ReportDiagnostic>> specificDiagnosticOptions = null;
			var concurrentBuild = true;
			var deterministic = false;
			XmlReferenceResolver xmlReferenceResolver = null;
			SourceReferenceResolver sourceReferenceResolver = null;
			MetadataReferenceResolver metadataReferenceResolver = null;
			AssemblyIdentityComparer assemblyIdentityComparer = null;
			StrongNameProvider strongNameProvider = null;
			var publicSign = false;
			var metadataImportOptions = MetadataImportOptions.Public;
			var compilationOptions = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
					false, null, null, null, null, OptimizationLevel.Debug, false, false, null, null,
					new ImmutableArray<byte>(), new bool?(), Platform.AnyCpu, ReportDiagnostic.Default, warningLevel,
					specificDiagnosticOptions, concurrentBuild, deterministic, xmlReferenceResolver,
					sourceReferenceResolver, metadataReferenceResolver, assemblyIdentityComparer, 
					strongNameProvider, publicSign, metadataImportOptions, nullableContextOptions)
				.WithOptimizationLevel(OptimizationLevel.Release)
				.WithMetadataImportOptions(MetadataImportOptions.All)
				.WithReferencesSupersedeLowerVersions(true)
				.WithTopLevelBinderFlags(BinderFlags.SuppressObsoleteChecks |
					BinderFlags.UnsafeRegion |
					BinderFlags.UncheckedRegion |
					BinderFlags.IgnoreAccessibility |
					BinderFlags.AllowAwaitInUnsafeContext |
					BinderFlags.IgnoreCorLibraryDuplicatedTypes)
				.WithAssemblyIdentityComparer(DesktopAssemblyIdentityComparer.Default);
			
			

			// The stub trees go in first; the attribute tree depends on the reference names this
			// compilation resolves.
			var compilation = CSharpCompilation.Create("RoslynExpressionCompiler",
					new[] {Intrinsics, IgnoresAccessChecks}, 
					metadataReferencesForRoslyn, compilationOptions);
			
			// Workaround for non-public internal access for method invoke which is done in Microsoft Visual Studio
			// https://docs.microsoft.com/en-us/dotnet/api/system.runtime.compilerservices.ignoresaccesschecksto?view=netframework-4.8 
			var ignoresAccessChecksText = new StringBuilder("using System.Runtime.CompilerServices;\n");
			// Emits one assembly attribute per referenced assembly. For a reference named Foo, the
			// line is [assembly: IgnoresAccessChecksTo(@"Foo")].
			foreach (var referencedAssemblyName in compilation.ReferencedAssemblyNames.Select(x => x.Name)) {
				ignoresAccessChecksText.Append(@"[assembly: IgnoresAccessChecksTo(@""");
				ignoresAccessChecksText.Append(referencedAssemblyName);
				ignoresAccessChecksText.Append("\")]\n");
			}

			var ignoresAccessChecksSyntaxTree = ParseSyntaxTree(ignoresAccessChecksText.ToString());


			// AddSyntaxTrees returns a new compilation. That returned value, not the earlier one,
			// carries the access attributes.
			return compilation.AddSyntaxTrees(ignoresAccessChecksSyntaxTree);
		}

		/// <summary>
		/// Parses with the shared latest-version options, so the stubs and any generated source
		/// accept the newest syntax.
		/// </summary>
		private static SyntaxTree ParseSyntaxTree(string text) {
			return SyntaxFactory.ParseSyntaxTree(text, ourCSharpParseOptions);
		}
	}
}
