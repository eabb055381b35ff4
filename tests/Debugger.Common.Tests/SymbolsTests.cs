/*
 * Builds a small assembly with its PDB once, opens it through SymManagedReaderFactory and checks
 * how source lines and columns resolve to methods and sequence points. Line and column numbers
 * below are 1-based positions in Source. MethodName maps a resolved method token back to its name
 * through a separate metadata load.
 */
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.PathResolution;
using Debugger.Common.SymReaders;
using Debugger.Common.Utils;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Xunit;

namespace Debugger.Common.Tests
{
  /// <summary>A source line bound to methods and sequence points through the symbol reader of a built assembly.</summary>
  public class SymbolsTests
  {
    private const string Source =
@"using System;
using System.Linq;

namespace Sample
{
  public class Calc
  {
    private int myBase = Compute();

    public Calc() { }

    public Calc(int extra) { }

    public int Add(int a, int b)
    {
      var sum = a + b;


      return sum + myBase;
    }

    public int Twice(int[] xs)
    {
      var r = xs.Select(x => x * 2).Sum();
      return r;
    }

    private static int Compute() => 1;
  }
}
";
    private const int LambdaLine = 24;

    /// <summary>
    /// Shared by all tests of the class, so the source is compiled once.
    /// </summary>
    private static readonly TestAssemblyBuilder.Built ourBuilt = TestAssemblyBuilder.Build("Sample", Source);

    /// <summary>
    /// Passes no symbol-to-user path resolvers; OpenDocument then asks for the source path the PDB
    /// recorded.
    /// </summary>
    private static (IManagedSymbolReader reader, IPathResolutionManager paths) OpenReader()
    {
      var paths = new PathResolutionManager(Enumerable.Empty<ISymbolToUserPathResolver>());
      var data = new SymManagedReaderFactory(Lifetime.Eternal).CreateManagedSymbolReaderForAssembly(Lifetime.Eternal,
        FileSystemPath.Parse(ourBuilt.DllPath), DebugSymbolsKind.Pdb, null, paths);
      Assert.NotNull(data);
      return (data.Reader, paths);
    }

    private static string MethodName(uint token)
    {
      // Each call loads and disposes its own loader.
      using (var loader = new MetadataLoader())
      {
        var assembly = loader.LoadFrom(FileSystemPath.Parse(ourBuilt.DllPath));
        return assembly.Internals.GetMethodFromToken(new MetadataToken(token)).Method.Name;
      }
    }

    [Fact]
    public void LineInsideMethodBindsToItsStatement()
    {
      var document = OpenDocument();
      var binding = ManagedSymbolsUtil.ResolveBestMethodAndSequencePoints(document, 16, 0, false).Single();
      Assert.Equal("Add", MethodName(binding.Item1.Token));
      Assert.Equal(16, binding.Item2.Single().StartLine);
      Assert.False(binding.Item2.Single().IsHidden);
    }

    [Fact]
    public void ColumnInsideLambdaBindsTheLambda()
    {
      var document = OpenDocument();
      // IndexOf is 0-based, so adding 1 gives the 1-based column where x * 2 starts.
      var column = Source.Split('\n')[LambdaLine - 1].IndexOf("x * 2", System.StringComparison.Ordinal) + 1;
      // Column 0 resolves the line to the enclosing method, while a column inside the lambda
      // resolves to the lambda's own generated method.
      Assert.Equal("Twice", MethodName(ManagedSymbolsUtil.ResolveBestMethodAndSequencePoints(document, LambdaLine, 0, false).Single().Item1.Token));
      Assert.Contains("<Twice>b__", MethodName(ManagedSymbolsUtil.ResolveBestMethodAndSequencePoints(document, LambdaLine, column, false).Single().Item1.Token));
    }

    [Fact]
    public void FieldInitializerBindsInEveryConstructorOnlyAsMultiMethod()
    {
      var document = OpenDocument();
      Assert.Single(ManagedSymbolsUtil.ResolveBestMethodAndSequencePoints(document, 8, 0, false));
      var all = ManagedSymbolsUtil.ResolveBestMethodAndSequencePoints(document, 8, 0, true).ToList();
      Assert.Equal(2, all.Count);
      Assert.All(all, x => Assert.Equal(".ctor", MethodName(x.Item1.Token)));
      Assert.All(all, x => Assert.Equal(8, x.Item2.Single().StartLine));
    }

    [Fact]
    public void BlankLineMovesToNearestStatementAndLineOutsideMethodsBindsNothing()
    {
      var document = OpenDocument();
      var binding = ManagedSymbolsUtil.ResolveBestMethodAndSequencePoints(document, 18, 0, false).Single();
      Assert.Equal("Add", MethodName(binding.Item1.Token));
      Assert.Equal(19, binding.Item2.Single().StartLine);
      Assert.Empty(ManagedSymbolsUtil.ResolveBestMethodAndSequencePoints(document, 2, 0, false));
    }

    private static IManagedSymbolDocument OpenDocument()
    {
      var (reader, paths) = OpenReader();
      var document = reader.GetDocument(paths.CreateUserPathFrom(ourBuilt.SourcePath));
      Assert.NotNull(document);
      return document;
    }

    [Fact]
    public void ImportsOfAMethodComeFromItsPdbScopes()
    {
      var (reader, _) = OpenReader();
      // The assembly was built from one source file, hence one document.
      var add = reader.GetDocuments().Single().Methods.First(x => MethodName(x.Token) == "Add");
      // The imports are the two using directives at the top of Source.
      var namespaces = add.GetImports().Select(x => x.TargetNamespace).ToList();
      Assert.Contains("System", namespaces);
      Assert.Contains("System.Linq", namespaces);
    }

    [Fact]
    public void UnknownFileHasNoDocumentAndMissingPdbNoReader()
    {
      var (reader, paths) = OpenReader();
      // A path the PDB never recorded yields a null document, and a missing PDB yields null reader
      // data rather than an exception.
      Assert.Null(reader.GetDocument(paths.CreateUserPathFrom("/nowhere/Other.cs")));
      var data = new SymManagedReaderFactory(Lifetime.Eternal).CreateManagedSymbolReader(Lifetime.Eternal,
        FileSystemPath.Parse(ourBuilt.Directory + "/missing.pdb"), DebugSymbolsKind.Pdb, null, paths);
      Assert.Null(data);
    }
  }
}
