/*
 * Reads an assembly path, a file:line pair and an optional expression, loads the assembly's
 * metadata and PDB symbols, and finds the symbol document for the file. If no resolver maps the
 * file, it teaches the heuristic resolver a mapping to the symbol document with the same name. It
 * then prints every method and IL offset where the line binds. With an expression, it compiles it
 * in the first binding's context, then loads the generated assembly through the same loader and
 * prints the evaluation method's signature and IL. References supplies the compiler's metadata
 * references, and ExampleContext is a context with no session. The exit code is 2 for bad usage, 1
 * for any failure along the way and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.PathResolution;
using Debugger.Common.SymReaders;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen.Compilation;

namespace DebuggerCore
{
  /// <summary>
  /// Given an assembly with its PDB and a file:line, prints where a breakpoint there binds (methods, IL offsets,
  /// sequence points) and the IL an expression compiles to in the first bound method's context.
  ///   DebuggerCore &lt;assembly.dll&gt; &lt;file&gt;:&lt;line&gt; [expression]
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      // Only a colon is required here; the file and the line are split at its last occurrence
      // below.
      if (args.Length < 2 || !args[1].Contains(':'))
      {
        Console.Error.WriteLine("usage: DebuggerCore <assembly.dll> <file>:<line> [expression]");
        return 2;
      }

      var assemblyPath = FileSystemPath.Parse(Path.GetFullPath(args[0]));
      var separator = args[1].LastIndexOf(':');
      var userFile = Path.GetFullPath(args[1].Substring(0, separator));
      var line = int.Parse(args[1].Substring(separator + 1));
      var expression = args.Length > 2 ? args[2] : null;

      // Every return inside this block disposes the loader, and the generated assembly is loaded
      // through it too, so it has to stay open until the IL has been printed.
      using (var loader = new MetadataLoader(assemblyPath.Directory))
      {
        var assembly = loader.LoadFrom(assemblyPath);

        // Symbol paths are matched to the user's file by the session's resolvers; the heuristic one learns the
        // mapping from a symbol document with the same file name.
        var heuristic = new HeuristicPathResolver(Logger.GetLogger("paths"));
        // The resolver is kept in its own variable so the fallback below can add a mapping to it,
        // which the same manager then uses on the second GetDocument call.
        var paths = new PathResolutionManager(new ISymbolToUserPathResolver[] {heuristic});
        var symbols = new SymManagedReaderFactory(Lifetime.Eternal).CreateManagedSymbolReaderForAssembly(Lifetime.Eternal, assemblyPath,
          DebugSymbolsKind.Pdb, null, paths);
        if (symbols == null)
        {
          Console.Error.WriteLine($"No symbols for {assemblyPath}");
          return 1;
        }
        var reader = symbols.Reader;
        // The user path is created once and reused for the retry, so the retry depends only on the
        // mapping added in between.
        var userPath = paths.CreateUserPathFrom(userFile);
        var document = reader.GetDocument(userPath);
        if (document == null)
        {
          // Fallback: every symbol document whose file name matches the user's, e.g. "Shapes.cs",
          // is a candidate, and the nearest one is mapped to the user's file.
          var urls = reader.GetDocuments().Select(x => x.Url.OriginUrl).Where(x => Path.GetFileName(x) == Path.GetFileName(userFile)).ToList();
          // The nearest-path helper is only called on a non-empty candidate list.
          var nearest = urls.Count == 0 ? null : userFile.GetNearestPathAmong(urls);
          if (nearest != null)
          {
            heuristic.AddSymbolToUserPathMapping(nearest, userFile);
            document = reader.GetDocument(userPath);
          }
        }
        if (document == null)
        {
          Console.Error.WriteLine($"{userFile} is not among the symbol documents of {assemblyPath.Name}");
          return 1;
        }
        Console.WriteLine($"Document: {document.Url.OriginUrl} ({document.Methods.Count} methods with code)");

        // Each result pairs a symbol method with the sequence points it has on the line. A line
        // such as the sample's `rectangles.Sum(r => r.Area())` holds code of both Total and the
        // lambda's separate method, so more than one pair can come back.
        var bindings = ManagedSymbolsUtil.ResolveBestMethodAndSequencePoints(document, line, 0, true).ToList();
        if (bindings.Count == 0)
        {
          Console.WriteLine($"Line {line}: no code, the breakpoint doesn't bind");
          return 1;
        }
        foreach (var (symbolMethod, points) in bindings.Select(x => (x.Item1, x.Item2)))
        {
          // The symbol method's token looks up the metadata method, which supplies the declaring
          // type and name for printing.
          var method = assembly.Internals.GetMethodFromToken(new MetadataToken(symbolMethod.Token)).Method;
          foreach (var point in points)
            Console.WriteLine($"Line {line} binds in {method.DeclaringType.FullyQualifiedName}::{method.Name} (0x{symbolMethod.Token:X8}) " +
                              $"at IL_{point.Offset:X4}, sequence point {point.StartLine}:{point.StartColumn}-{point.EndLine}:{point.EndColumn}");
        }

        if (expression == null) return 0;

        // Only the first binding is used, and the IL offset of its first sequence point is where
        // the expression is compiled. The count check above guarantees bindings[0] exists.
        var (bound, boundPoints) = (bindings[0].Item1, bindings[0].Item2);
        // The module is built from the assembly file's raw bytes, next to the already loaded
        // metadata.
        var module = new DebuggerModuleMetadata(assembly, File.ReadAllBytes(assemblyPath.FullPath), true, assemblyPath);
        var info = new MethodInfoForCompilation(module, (int) bound.Token, boundPoints[0].Offset, methodSymbols: bound, symbolReader: reader);
        var references = new References(loader, assembly);
        // The same References object is passed twice because it implements both provider
        // interfaces the compiler asks for.
        var compiler = new CSharpExpressionCompiler<ExampleContext>(Logger.GetLogger("compiler"), references, references);
        var result = compiler.CompileExpression(new ExampleContext(), info, expression);
        // A failure prints the compiler's message. A success is loaded as an assembly, and its
        // type is found by qualified name. Single requires exactly one method with the given name,
        // whose parameters, return type and rendered IL are printed.
        switch (result)
        {
          case FailedResult failed:
            Console.WriteLine($"'{expression}' does not compile here: {failed.ErrorMessage}");
            return 1;
          case SuccessResult success:
            var generated = loader.LoadFrom(success.Assembly);
            var type = generated.GetTypeInfoFromQualifiedName(success.TypeName, false);
            var evaluate = type.GetMethods().Single(x => x.Name == success.MethodName);
            Console.WriteLine($"'{expression}' compiles to {type.FullyQualifiedName}::{evaluate.Name}" +
                              $"({string.Join(", ", evaluate.Parameters.Select(p => p.Type.FullName + " " + p.Name))}) " +
                              $"returning {evaluate.Signature.ReturnType.FullName}:");
            foreach (var instruction in new ImageBodyReader(generated).GetMethodBody(evaluate).Instructions)
              Console.WriteLine("  " + IlRenderer.GetInstructionString(instruction));
            return 0;
          // Any other result kind counts as a failure.
          default:
            return 1;
        }
      }
    }

    /// <summary>
    /// Wraps DebugPathsUtils.GetNearestPath as an extension so the call reads from the user's path.
    /// </summary>
    private static string GetNearestPathAmong(this string path, IEnumerable<string> candidates) => Debugger.Common.Utils.DebugPathsUtils.GetNearestPath(path, candidates);

    /// <summary>An evaluation context with default options and no debuggee: only compiling is asked of it.</summary>
    private sealed class ExampleContext : EvaluationContext
    {
      public ExampleContext() : base(new EvaluationOptions()) { }
      public override IDebuggerSessionInternal Session => null;
    }

    /// <summary>The references an expression compiles against: the assembly and those it references, found by the loader,
    /// with, as a debuggee's app domain would have them loaded, the targets of a facade that forwards all its types
    /// (e.g. netstandard.dll).</summary>
    private sealed class References : IRoslynReferencesProvider<ExampleContext>, IImportedNamespacesProvider<ExampleContext>
    {
      private readonly MetadataReferenceForRoslyn myCurrent;
      private readonly MetadataReferenceForRoslyn[] myReferenced;

      /// <summary>
      /// Direct references that the loader can't resolve, or that have no location, are dropped. A
      /// resolved reference with no types is treated as a facade, and its own references are
      /// resolved the same way.
      /// </summary>
      public References(MetadataLoader loader, IMetadataAssembly assembly)
      {
        myCurrent = new MetadataReferenceForRoslyn(assembly.Location);
        var direct = assembly.ReferencedAssembliesNames.Select(loader.TryResolve).Where(x => x != null && !x.Location.IsEmpty).ToArray();
        var forwardedTo = direct.Where(x => x.GetTypes().Length == 0).SelectMany(x => x.ReferencedAssembliesNames).Select(loader.TryResolve)
          .Where(x => x != null && !x.Location.IsEmpty);
        // Grouping by full path keeps one reference per file, e.g. a library named directly and
        // again through a facade appears once.
        myReferenced = direct.Concat(forwardedTo).GroupBy(x => x.Location.FullPath).Select(x => new MetadataReferenceForRoslyn(x.First().Location)).ToArray();
      }

      /// <summary>
      /// The compiler gets the referenced assemblies followed by the current one, while
      /// GetStaticReferences hands the current one back separately through its out parameter.
      /// </summary>
      public IReadOnlyCollection<MetadataReferenceForRoslyn> GetReferences(ExampleContext context) => myReferenced.Concat(new[] {myCurrent}).ToArray();

      public IReadOnlyCollection<MetadataReferenceForRoslyn> GetStaticReferences(ExampleContext context, out MetadataReferenceForRoslyn currentAssembly)
      {
        currentAssembly = myCurrent;
        return myReferenced;
      }

      /// <summary>
      /// No namespaces are imported, so names in the expression resolve only through the method's
      /// own context.
      /// </summary>
      public IReadOnlyCollection<string> GetImports(ExampleContext context) => new string[0];
    }
  }
}
