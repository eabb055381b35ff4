/*
 * Compiles C# expressions in the context of a method or type from an assembly built from Source,
 * then checks or runs the generated IL. Open loads the built assembly's metadata and its PDB
 * symbols. A MethodInfoForCompilation ties a method token and an IL offset, taken from a sequence
 * point, to those symbols; that is how locals come into scope. The compiler gets its references
 * and imports from FileReferencesProvider. Results are checked by disassembling them into text
 * lines, or by loading the generated bytes and running them in the IL interpreter with values from
 * a reflection context.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.PathResolution;
using Debugger.Common.SymReaders;
using Debugger.Common.Tests;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Evaluation.NewGen.Compilation;
using Xunit;

namespace Mono.Debugging.Tests
{
  /// <summary>Gives the compiler the debuggee's assembly and the runtime's libraries as references.</summary>
  public sealed class FileReferencesProvider : IRoslynReferencesProvider<TestContext>, IImportedNamespacesProvider<TestContext>
  {
    /// <summary>
    /// The debuggee's own assembly, kept apart from the fixed runtime libraries.
    /// </summary>
    private readonly MetadataReferenceForRoslyn myCurrent;
    private readonly MetadataReferenceForRoslyn[] myStatic;

    public FileReferencesProvider(string assemblyPath)
    {
      // The directory holding the core library of the running runtime; the other fixed libraries
      // are taken from the same place.
      var runtime = Path.GetDirectoryName(typeof(object).Assembly.Location);
      myCurrent = new MetadataReferenceForRoslyn(FileSystemPath.Parse(assemblyPath));
      myStatic = new[] { "mscorlib.dll", "System.dll", "System.Core.dll" }
        .Select(x => new MetadataReferenceForRoslyn(FileSystemPath.Parse(Path.Combine(runtime, x)))).ToArray();
    }

    /// <summary>
    /// All references in one list: the runtime libraries first, the debuggee last.
    /// </summary>
    public IReadOnlyCollection<MetadataReferenceForRoslyn> GetReferences(TestContext context) => myStatic.Concat(new[] { myCurrent }).ToArray();

    /// <summary>
    /// The same references split in two: the fixed libraries as the result, the debuggee's assembly
    /// through the out parameter.
    /// </summary>
    public IReadOnlyCollection<MetadataReferenceForRoslyn> GetStaticReferences(TestContext context, out MetadataReferenceForRoslyn currentAssembly)
    {
      currentAssembly = myCurrent;
      return myStatic;
    }

    public IReadOnlyCollection<string> GetImports(TestContext context) => new string[0];
  }

  /// <summary>An expression compiled for a method of a built assembly (with its PDB) into the IL of an evaluation method.</summary>
  public class ExpressionCompilerTests
  {
    internal const string Source =
@"namespace Geometry
{
  public class Point
  {
    public int X;
    private int y;

    public Point(int x, int y) { X = x; this.y = y; }

    public int Scale(int k)
    {
      var local = X + k;
      return local * y;
    }
  }
}
";

    /// <summary>
    /// Built once, when the class is first used, and shared by every test.
    /// </summary>
    private static readonly TestAssemblyBuilder.Built ourBuilt = TestAssemblyBuilder.Build("Geometry", Source);

    internal sealed class Target
    {
      public MetadataLoader Loader;
      public DebuggerModuleMetadata Module;
      public IManagedSymbolReader Reader;
      public IMetadataTypeInfo Point;
      public IMetadataMethod Scale;
    }

    /// <summary>
    /// Loads the metadata and PDB symbols of a built assembly and finds Geometry.Point and its
    /// Scale method; the loader is kept in Target because later steps load more modules through it.
    /// </summary>
    internal static Target Open(TestAssemblyBuilder.Built built)
    {
      var loader = new MetadataLoader();
      var assembly = loader.LoadFrom(FileSystemPath.Parse(built.DllPath));
      var paths = new PathResolutionManager(Enumerable.Empty<ISymbolToUserPathResolver>());
      // Asks for PDB symbols only; no metadata import is passed.
      var reader = new SymManagedReaderFactory(Lifetime.Eternal).CreateManagedSymbolReaderForAssembly(Lifetime.Eternal,
        FileSystemPath.Parse(built.DllPath), DebugSymbolsKind.Pdb, null, paths).Reader;
      var point = assembly.GetTypeInfoFromQualifiedName("Geometry.Point", false);
      return new Target
      {
        Loader = loader, Module = new DebuggerModuleMetadata(assembly, built.Image, true, FileSystemPath.Parse(built.DllPath)),
        Reader = reader, Point = point, Scale = point.GetMethods().Single(x => x.Name == "Scale")
      };
    }

    private static CSharpExpressionCompiler<TestContext> CreateCompiler()
    {
      var provider = new FileReferencesProvider(ourBuilt.DllPath);
      // One provider serves as both the references provider and the imports provider.
      return new CSharpExpressionCompiler<TestContext>(Logger.GetLogger("compiler"), provider, provider);
    }

    /// <summary>The IL of the generated evaluation method, one instruction per line.</summary>
    internal static string[] Disassemble(SuccessResult result, string referencesDirectory)
    {
      // The loader gets the built assembly's directory, where the generated code's references can
      // be resolved.
      using (var loader = new MetadataLoader(FileSystemPath.Parse(referencesDirectory)))
      {
        var assembly = loader.LoadFrom(result.Assembly);
        var type = assembly.GetTypeInfoFromQualifiedName(result.TypeName, false);
        var method = type.GetMethods().Single(x => x.Name == result.MethodName);
        // Each instruction is rendered as text, so the tests search it for substrings such as an
        // opcode or a field reference.
        return new ImageBodyReader(assembly).GetMethodBody(method).Instructions.Select(IlRenderer.GetInstructionString).ToArray();
      }
    }

    [Fact]
    public void ExpressionOverLocalsArgumentsAndPrivateFieldsCompilesToIL()
    {
      var target = Open(ourBuilt);
      var symbols = target.Reader.GetMethod(target.Scale.Token.Value);
      var returnLine = symbols.SequencePoints.First(x => x.StartLine == 13);
      var info = new MethodInfoForCompilation(target.Module, (int) target.Scale.Token.Value, returnLine.Offset,
        methodSymbols: symbols, symbolReader: target.Reader);

      // The expression mixes a local, a public field, an argument and a private field.
      var result = Assert.IsType<SuccessResult>(CreateCompiler().CompileExpression(new TestContext(new TestSession()), info, "local + X * k + y"));
      var il = Disassemble(result, ourBuilt.Directory);

      Assert.Contains(il, x => x.Contains("ldfld System.Int32 Geometry.Point::X"));
      Assert.Contains(il, x => x.Contains("ldfld System.Int32 Geometry.Point::y"));
      Assert.Contains(il, x => x.Contains(": mul"));
      // k is read as argument one, after the instance in argument zero.
      Assert.Contains(il, x => x.Contains(": ldarg.1"));
      // The method must end by returning the value.
      Assert.EndsWith(": ret", il.Last());
    }

    [Fact]
    public void CompiledExpressionRunsInTheInterpreterWithTheFramesValues()
    {
      var target = Open(ourBuilt);
      var symbols = target.Reader.GetMethod(target.Scale.Token.Value);
      var info = new MethodInfoForCompilation(target.Module, (int) target.Scale.Token.Value, symbols.SequencePoints.First(x => x.StartLine == 13).Offset,
        methodSymbols: symbols, symbolReader: target.Reader);
      var result = Assert.IsType<SuccessResult>(CreateCompiler().CompileExpression(new TestContext(new TestSession()), info, "local + X * k + y"));

      // As the IL evaluator does: the generated assembly is read from memory and its method interpreted in the frame.
      var access = new JetBrains.Metadata.Access.ILReader.ILReaderMetadataAccess(new MemoryStream(result.Assembly), null, System.DateTime.Now);
      var generated = target.Loader.LoadAssemblyModule(null, access, JetBrains.Metadata.Access.MetadataToken.Nil, _ => true, true);
      var type = (IMetadataClassType) generated.GetTypeFromQualifiedName(result.TypeName, false);
      // IsResolved shows the generated type was found in the module loaded from memory.
      Assert.True(type.IsResolved);
      var method = type.Type.GetMethods().Single(x => x.Name == result.MethodName);
      // The body is read from an unmanaged copy of the same bytes.
      var body = new ImageBodyReader(generated, new JetBrains.Metadata.Utils.UnmanagedBlob(JetBrains.Metadata.Utils.UnmanagedBlock.FromArray(result.Assembly))).GetMethodBody(method);

      var runtime = System.Reflection.Assembly.Load(ourBuilt.Image);
      // A real Point, built from the same image, with X = 2 and y = 5.
      var point = System.Activator.CreateInstance(runtime.GetType("Geometry.Point"), 2, 5);
      // The instance and k = 3 are the frame's arguments; the one local is X + k = 5, as it is at
      // the return line.
      var context = new ReflectionInterpreterContext(new TestContext(new TestSession()), target.Loader, runtime, target.Module.MetadataAssembly, point, 3)
        {Locals = new[] {new Val(2 + 3)}};
      var value = new Mono.Debugging.Evaluation.NewGen.VirtualExecution.ILCodeInterpreter<Val>(context, target.Loader).ExecuteMethod(method, body, target.Scale);
      // local + X * k + y gives 5 + 6 + 5 = 16.
      Assert.Equal(5 + 2 * 3 + 5, value.Obj);
    }

    [Fact]
    public void DisplayStringCompilesInTheTypeContext()
    {
      var target = Open(ourBuilt);
      // A type, not a method, is the context, so the display string sees the instance's fields,
      // private y included.
      var info = new TypeInfoForCompilation(target.Module, (int) target.Point.Token.Value);
      var result = Assert.IsType<SuccessResult>(CreateCompiler().CompileDisplayString(new TestContext(new TestSession()), info, "X + y"));
      Assert.Contains(Disassemble(result, ourBuilt.Directory), x => x.Contains("ldfld System.Int32 Geometry.Point::y"));
    }

    [Fact]
    public void UnknownNameFailsWithTheCompilerMessage()
    {
      var target = Open(ourBuilt);
      var symbols = target.Reader.GetMethod(target.Scale.Token.Value);
      // Offset 0 is enough, because the name is unknown everywhere in the method.
      var info = new MethodInfoForCompilation(target.Module, (int) target.Scale.Token.Value, 0, methodSymbols: symbols, symbolReader: target.Reader);
      var result = Assert.IsType<FailedResult>(CreateCompiler().CompileExpression(new TestContext(new TestSession()), info, "missing + 1"));
      Assert.Contains("missing", result.ErrorMessage);
    }
  }
}
