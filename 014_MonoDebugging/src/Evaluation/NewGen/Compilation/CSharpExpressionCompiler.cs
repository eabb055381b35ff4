/*
 * Compiles a C# expression typed by the user against the method of a stopped frame, using Roslyn's
 * expression evaluator. Each call builds fresh metadata references from the references provider.
 * It also builds a new compilation that holds only those references plus the intrinsic stub tree.
 * CompileExpression finds the frame's module by its MVID and builds an EvaluationContext, either
 * from a native symbol reader or from debug info assembled here from the managed symbol method. It
 * then compiles the expression with the frame's user objects as aliases. The first error
 * diagnostic becomes a failed result; otherwise the generated assembly, method, type and format
 * specifiers are returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Runtime.CompilerServices;
using Autofac;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeGen;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.ExpressionEvaluator;
using Microsoft.CodeAnalysis.CSharp.Symbols;
using Microsoft.CodeAnalysis.CSharp.Symbols.Metadata.PE;
using Microsoft.CodeAnalysis.Debugging;
using Microsoft.CodeAnalysis.ExpressionEvaluator;
using Microsoft.CodeAnalysis.PooledObjects;
using Microsoft.CodeAnalysis.Text;
using Microsoft.DiaSymReader;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.ManagedSymbols;
using Mono.Debugging.Client.ManagedSymbols.SymReader;
using Mono.Debugging.Utils;
using Roslyn.Utilities;

using AssemblyIdentityComparer = Microsoft.CodeAnalysis.AssemblyIdentityComparer;
using CSharpCompilation = Microsoft.CodeAnalysis.CSharp.CSharpCompilation;
using CSharpCompilationOptions = Microsoft.CodeAnalysis.CSharp.CSharpCompilationOptions;
using CSharpEESymbolProvider = Microsoft.CodeAnalysis.CSharp.ExpressionEvaluator.CSharpEESymbolProvider;
using EvaluationContext = Microsoft.CodeAnalysis.CSharp.ExpressionEvaluator.EvaluationContext;

namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
	[DebuggerSessionComponent(typeof(DebuggerType))]
	public class CSharpExpressionCompiler <TContext> : IDebuggerExpressionCompiler<TContext> where TContext : Mono.Debugging.Evaluation.NewGen.EvaluationContext
	{
		public CSharpExpressionCompiler (ILogger logger, IRoslynReferencesProvider <TContext> referencesProvider,
		                                 IImportedNamespacesProvider <TContext> namespacesProvider)
		{
			myLogger = logger;
			myReferencesProvider = referencesProvider;
			myNamespacesProvider = namespacesProvider;
		}

		/// <summary>
		/// Reports whether the frame's module can be found, by MVID, in a compilation built from
		/// the current references. Any exception from the lookup is traced and turns into false.
		/// </summary>
		public bool CanCompile (TContext context, FrameStateForCompilation frameState)
		{
			var references = PrepareReferences (context);

			if (myLogger.IsTraceEnabled ()) {
				myLogger.Trace ("Roslyn references:");
				foreach (var reference in references) {
					myLogger.Trace (reference.Display ?? "");
				}
			}

			var compilation = GetCompilation (references);
			var assemblyIdentity = frameState.ContextMethodModule.MetadataAssembly.Mvid;

			try {
				compilation.GetModule (assemblyIdentity);
			} catch (Exception ex) {
				myLogger.Trace (ex, ExceptionOrigin.OuterWorld, $"Cannot get module {assemblyIdentity}");
				return false;
			}

			return true;
		}

		public ICompilationResult CompileExpression (TContext ctx, FrameStateForCompilation frameState,
		                                             string exp)
		{
			var diagnostics = DiagnosticBag.GetInstance ();
			var references = PrepareReferences (ctx);
			var compilation = GetCompilation (references);

			if (frameState == null)
				throw new EvaluatorException ("Failed to get current frame information");

			var assemblyIdentity = frameState.ContextMethodModule.MetadataAssembly.Mvid;

			PEModuleSymbol methodModule;

			// Unlike CanCompile, a module that cannot be found here is logged as an error and
			// raised as an EvaluatorException carrying the original message.
			try {
				methodModule = compilation.GetModule (assemblyIdentity);
			} catch (Exception ex) {
				myLogger.Error (ex);
				throw new EvaluatorException (ex.Message);
			}

			// A local signature token supplied with the frame wins; otherwise it is read from the
			// method body in the module's metadata.
			var localSigToken = frameState.LocalSigToken ?? GetLocalSigToken (methodModule, frameState.MethodToken);
			// The method token is reinterpreted as a method definition handle, so it must be a
			// MethodDef token.
			var methodHandle = (MethodDefinitionHandle) MetadataTokens.Handle (frameState.MethodToken);
			var sourceMethod = compilation.GetSourceMethod (assemblyIdentity, methodHandle);

			ISymUnmanagedReader unmanagedReader = frameState.SymbolReader.TryGetUnmanagedReader <ISymUnmanagedReader> ();
			EvaluationContext context;

			// With a native symbol reader, Roslyn reads scopes, imports and locals itself. Without
			// one, the getMethodDebugInfo callback builds that information from the managed symbol
			// method through CreateMethodDebugInfo.
			if (unmanagedReader != null) {
				if (myLogger.IsTraceEnabled ()) {
					myLogger.Trace ("Passing unmanaged reader to Roslyn");
				}

				context = EvaluationContext.CreateMethodContext (compilation, unmanagedReader,
				                                                 moduleVersionId: assemblyIdentity, methodToken: frameState.MethodToken,
				                                                 methodVersion: frameState.MethodVersion, ilOffset: frameState.ILOffset,
				                                                 localSignatureToken: localSigToken);
			} else {
				if (myLogger.IsTraceEnabled ()) {
					myLogger.Trace ("Unmanaged reader is null, passing simple symbols to Roslyn");
				}

				context = EvaluationContext.CreateMethodContext (compilation,
				                                                 moduleVersionId: assemblyIdentity, methodToken: frameState.MethodToken,
				                                                 methodVersion: frameState.MethodVersion, ilOffset: frameState.ILOffset,
				                                                 localSignatureToken: localSigToken,
				                                                 getMethodDebugInfo: provider => CreateMethodDebugInfo (ctx, provider, frameState.SymbolMethod, sourceMethod, frameState.ILOffset));
			}

			// Each user object becomes an ObjectId alias, so the expression can refer to it by
			// name; the alias carries an empty type GUID and no custom type info.
			var aliases = new List <Alias> (frameState.UserObjects.Count);
			foreach (var item in frameState.UserObjects) {
				aliases.Add (new Alias (DkmClrAliasKind.ObjectId, item.Name, item.FullName, type: item.Type, Guid.Empty,
				                        null));
			}

			// The text is compiled as an expression, and blank entries in the namespace import
			// options are dropped before being passed as extra imports.
			var cr = context.CompileExpression (exp, DkmEvaluationFlags.TreatAsExpression,
			                                    ImmutableArray.ToImmutableArray (aliases),
			                                    ImmutableArray.Create (ctx.Options.NamespaceImports.Where (import => !string.IsNullOrWhiteSpace (import)).ToArray ()),
			                                    diagnostics, out var resultProperties, null);

			// Only the first error-severity diagnostic is reported back; warnings alone never fail
			// the compilation.
			if (diagnostics.HasAnyErrors ()) {
				var firstDiagnostics = diagnostics.ToReadOnlyAndFree ().First (x =>
					x.Severity == DiagnosticSeverity.Error);

				if (myLogger.IsTraceEnabled ()) {
					myLogger.Trace ($"Compilation errors: {diagnostics}");
				}

				return new FailedResult (firstDiagnostics.GetMessage ());
			}

			return new SuccessResult (cr.Assembly, cr.MethodName, cr.TypeName, cr.FormatSpecifiers);
		}


		/// <summary>
		/// Stub declarations of debugger intrinsics, added to every compilation so that expressions
		/// calling these IntrinsicMethods members can bind; each body only returns null.
		/// </summary>
		private static readonly SyntaxTree Intrinsics = SyntaxFactory.ParseSyntaxTree (@"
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


		/// <summary>
		/// Reads the body of the given MethodDef token from the module's PE metadata and returns
		/// its local variable signature as a metadata token; GetMethodBodyOrThrow throws when the
		/// body cannot be read.
		/// </summary>
		private static int GetLocalSigToken (IModuleSymbol module, int methodHandle)
		{
			var metadata = module.GetMetadata ();
			var methodBody =
				metadata.Module.GetMethodBodyOrThrow ((MethodDefinitionHandle) MetadataTokens.EntityHandle (methodHandle));

			var localSignatureHandle = methodBody.LocalSignature;
			return MetadataTokens.GetToken (metadata.MetadataReader, localSignatureHandle);
		}

		/// <summary>
		/// Builds the debug info that Roslyn would otherwise read from a native PDB: hoisted local
		/// scopes, namespace import groups, local names and the IL span over which the context
		/// stays valid. The only caller omits isVbMethod, so scope ends are treated as exclusive.
		/// </summary>
		private MethodDebugInfo <TypeSymbol, LocalSymbol> CreateMethodDebugInfo (TContext ctx, CSharpEESymbolProvider provider,
		                                                                         [CanBeNull] IManagedSymbolMethod symbolMethod,
		                                                                         PEMethodSymbol sourceMethod, int ilOffset,
		                                                                         bool isVbMethod = false)
		{
			// State machine methods contribute their hoisted local scopes; any null link in the
			// chain yields an empty array, and null scopes are skipped.
			var hoistedLocalScopeRecords =
				symbolMethod?.StateMachineHoistedLocalScopes?.Scopes?
					.WhereNotNull ()
					.SelectAsArray (scope => new HoistedLocalScopeRecord (scope.StartOffset, scope.Length)) ??
				ImmutableArray <HoistedLocalScopeRecord>.Empty;

			var scopes = ArrayBuilder <ISymUnmanagedScope>.GetInstance ();
			var containingScopes = ArrayBuilder <ISymUnmanagedScope>.GetInstance ();

			var importsBuilder =
				ArrayBuilder <ImmutableArray <ImportRecord>>.GetInstance ();


			var importRecordsForAllScopes = new List <ImportRecord> ();

			// Provider namespaces and, when symbols exist, the method's PDB imports are merged
			// into one flat list.
			var externalNamespaces = myNamespacesProvider.GetImports (ctx);
			// E.g. System and etc
			importRecordsForAllScopes.AddRange (externalNamespaces.Select (ns =>
				                                                       new ImportRecord (ImportTargetKind.Namespace, alias: null,
				                                                                         targetType: null,
				                                                                         targetNamespaceOpt: ns, targetAssemblyOpt: null,
				                                                                         targetAssemblyAliasOpt: null))
			                                                      .ToImmutableArray ());


			// Imports from symbols keep their alias, and a null target namespace becomes an empty
			// string.
			if (symbolMethod != null) {
				// E.g. values from pdb custom debug info section
				var externalImports = symbolMethod?.GetImports ();

				// E.g. mscorlib, System.dll
				importRecordsForAllScopes.AddRange (externalImports.Select (import =>
					                                                            new ImportRecord (ImportTargetKind.Namespace, alias: import.Alias,
					                                                                              targetType: null,
					                                                                              targetNamespaceOpt: import.TargetNamespace ?? "", targetAssemblyOpt: null,
					                                                                              targetAssemblyAliasOpt: null))
				                                                           .ToImmutableArray ());
			}


			// Adds one empty import group per enclosing namespace of the method's type, stopping
			// at the global namespace, then a final group holding every collected import. For a
			// type in namespace A.B this yields two empty groups followed by the full one.
			for (var current = sourceMethod.ContainingType.ContainingNamespace;
			     current is object;
			     current = current.ContainingNamespace) {
				if (current.IsGlobalNamespace) {
					break;
				}
	
				importsBuilder.Add (ImmutableArray <ImportRecord>.Empty);
			}

			importsBuilder.Add (ImmutableArray.ToImmutableArray (importRecordsForAllScopes));


			// Without symbol information no scopes are collected, so there are no local names and
			// the reuse span is not narrowed by any scope.
			if (symbolMethod != null) {
				var unmanagedMethod = new ManagedMethodAdapter (symbolMethod);

				unmanagedMethod.GetAllScopes (scopes, containingScopes, ilOffset, isVbMethod);
			}


			var reuseSpan = GetReuseSpan (scopes, ilOffset, isVbMethod);
			// Local names are read from containingScopes only, not from every collected scope.
			var localNames = MetadataUtilities.GetLocalNames (containingScopes);

			// No extern aliases, dynamic or tuple local info, default namespace or constants are
			// supplied.
			var debugInfo = new MethodDebugInfo <TypeSymbol, LocalSymbol> (hoistedLocalScopeRecords, importsBuilder.ToImmutable (),
			                                                               ImmutableArray <ExternAliasRecord>.Empty, null, null,
			                                                               "", localNames, ImmutableArray <LocalSymbol>.Empty, reuseSpan);

			return debugInfo;
		}


		/// <summary>
		/// Turns each scope into an IL span and lets Roslyn narrow ILSpan.MaxValue so that the
		/// result stays inside the scopes containing ilOffset and clear of the others. With
		/// isEndInclusive, a scope from 10 to 20 becomes the span 10 to 21, end exclusive.
		/// </summary>
		private static ILSpan GetReuseSpan (ArrayBuilder <ISymUnmanagedScope> scopes, int ilOffset, bool isEndInclusive)
		{
			return MethodContextReuseConstraints.CalculateReuseSpan (ilOffset, ILSpan.MaxValue, scopes.Select (scope =>
				new ILSpan ((uint) scope.GetStartOffset (),
				            (uint) (scope.GetEndOffset () + (isEndInclusive ? 1 : 0)))));
		}

		/// <summary>
		/// Turns each reference from the provider into a Roslyn reference. Metadata that is already
		/// loaded is reused with the location's file path. Otherwise the file is read fully into
		/// memory, and both the stream and the metadata are stored back on the reference object for
		/// later calls. A reference that fails to load is traced and left out.
		/// </summary>
		private IEnumerable <PortableExecutableReference> PrepareReferences (TContext ctx)
		{
			return myReferencesProvider.GetReferences (ctx).SelectNotNull (x =>
			{
				switch (x.AssemblyMetadata) {
					case AssemblyMetadata assemblyMetadata:
						return assemblyMetadata.GetReference (filePath: x.Location.FileAccessPath);
					default:
						try {
							var fileSystemPath = x.Location.FullPath;
							var path = FileSystemPath.TryParse (fileSystemPath);
							var bytes = path.ReadAllBytes ();
							var stream = new MemoryStream (bytes);
							x.MetadataStream = stream;

							// With leaveOpen false, the metadata object takes ownership of the
							// memory stream.
							var metadata = AssemblyMetadata.CreateFromStream (stream, leaveOpen: false);
							x.AssemblyMetadata = metadata;

							return metadata.GetReference ();
						} catch (Exception e) {
							myLogger.Trace (e);
						}

						break;
				}

				return null;
			});
		}

		/// <summary>
		/// Creates a library compilation named RoslynExpressionCompiler that holds only the
		/// intrinsics tree and the given references.
		/// </summary>
		private static CSharpCompilation GetCompilation (IEnumerable <PortableExecutableReference> metadataReferencesForRoslyn)
		{
			var assemblyName = "RoslynExpressionCompiler";
			var trees = new[] {Intrinsics};
			var references = metadataReferencesForRoslyn;


			// Importing all metadata, together with IgnoreAccessibility, lets expressions reach
			// the debuggee's private and internal members. IgnoreCorLibraryDuplicatedTypes
			// tolerates core types that are defined in more than one referenced assembly.
			var options = new CSharpCompilationOptions (OutputKind.DynamicallyLinkedLibrary, allowUnsafe: false)
			              .WithMetadataImportOptions (MetadataImportOptions.All)
			              .WithTopLevelBinderFlags (BinderFlags.UnsafeRegion | BinderFlags.IgnoreAccessibility | BinderFlags.IgnoreCorLibraryDuplicatedTypes);

			return CSharpCompilation.Create (assemblyName, trees, references, options);
		}


		/// <summary>
		/// Set once in the constructor; references and namespace imports are queried again from the
		/// providers on every compile.
		/// </summary>
		private readonly ILogger myLogger;
		private readonly IRoslynReferencesProvider <TContext> myReferencesProvider;
		private readonly IImportedNamespacesProvider <TContext> myNamespacesProvider;
	}
}
