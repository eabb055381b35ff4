/*
 * Loads assemblies built on the fly through the metadata reader and checks two consumers. One is
 * the overload resolution engine choosing among the methods of a metadata type. The other is the
 * Razor path resolver, which maps a view's relative path to the project folder when the view is
 * embedded as a resource. Each test disposes its MetadataLoader after use, and the Razor test
 * reuses HostOutputs from the session tests to describe the built assembly.
 */
using System;
using System.IO;
using System.Linq;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.OutputAssemblies;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Mono.Debugging.Evaluation.OverloadResolution;
using Mono.Debugging.Win32.OverloadResolution;
using Mono.Debugging.Win32.RazorPathResolution;
using Xunit;

namespace Mono.Debugging.Win32.Tests
{
  /// <summary>Overload resolution over metadata types and Razor paths found through embedded resources.</summary>
  public class MetadataTests
  {
    /// <summary>
    /// M has int, long, object and params int[] overloads; Short only supplies a short and a string
    /// argument type for the tests.
    /// </summary>
    private const string Source =
@"namespace Web
{
  public class Calls
  {
    public void M(int x) { }
    public void M(long x) { }
    public void M(object x) { }
    public void M(params int[] xs) { }
    public void Short(short s, string t) { }
  }
}
";

    private static IMetadataAssembly Load(MetadataLoader loader, string path) => loader.LoadFrom(FileSystemPath.Parse(path));

    [Fact]
    public void OverloadIsChosenByTheBetterConversion()
    {
      var built = Debugger.Common.Tests.TestAssemblyBuilder.Build("Calls", Source);
      using (var loader = new MetadataLoader())
      {
        var calls = Load(loader, built.DllPath).GetTypes().Single(t => t.Name == "Calls");
        var owner = calls.AsOpenClassType();
        var candidates = calls.GetMethods().Where(m => m.Name == "M")
          .Select(m => new ResolutionMethodInfo<IMetadataType, IMetadataMethod>(m, owner)).ToArray();
        var shortMethod = calls.GetMethods().Single(m => m.Name == "Short");
        // candidates[0] is M(int), the first declared, so its parameter gives the int type; the
        // first assert below confirms it.
        var intType = candidates[0].Method.Parameters[0].Type;
        var engine = new CorOverloadResolutionEngine(new CorDebuggerEntityProperties());

        IMetadataMethod Pick(params IMetadataType[] args)
        {
          // Resolve gets no type arguments and one argument per given type; the result's Kind is
          // printed when resolution fails.
          var result = engine.Resolve(candidates, null, args.Select(a => new ResolutionArgumentInfo<IMetadataType>(a)).ToArray());
          Assert.True(result.IsSuccess(), result.Kind.ToString());
          return result.SelectedCandidate.Method;
        }

        Assert.Equal("System.Int32", Pick(intType).Parameters[0].Type.FullName);
        // A short argument picks M(int) over M(long) and M(object), and a string argument only
        // fits M(object).
        Assert.Equal("System.Int32", Pick(shortMethod.Parameters[0].Type).Parameters[0].Type.FullName);
        Assert.Equal("System.Object", Pick(shortMethod.Parameters[1].Type).Parameters[0].Type.FullName);
        // Two int arguments match no single-parameter overload, so only the expanded params form
        // applies, and the result reports it.
        var expanded = engine.Resolve(candidates, null, new[] {new ResolutionArgumentInfo<IMetadataType>(intType), new ResolutionArgumentInfo<IMetadataType>(intType)});
        Assert.True(expanded.IsSuccess());
        Assert.True(expanded.ParamsInvocation);
      }
    }

    [Fact]
    public void RazorPathIsResolvedWhenTheViewIsEmbedded()
    {
      var directory = Path.Combine(Path.GetTempPath(), "h006-tests", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(directory);
      var dll = Path.Combine(directory, "Web.dll");
      var compilation = CSharpCompilation.Create("Web", new[] {CSharpSyntaxTree.ParseText("namespace Web { class Page {} }")},
        new[] {MetadataReference.CreateFromFile(typeof(object).Assembly.Location)}, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
      // Only Index.cshtml is embedded, under a dotted resource name; Other.cshtml below has no
      // resource and does not resolve.
      var view = new ResourceDescription("Web.Views.Home.Index.cshtml", () => new MemoryStream(new byte[] {1}), true);
      using (var stream = File.Create(dll))
        Assert.True(compilation.Emit(stream, manifestResources: new[] {view}).Success);

      var project = Path.Combine(directory, "project");
      // The output info ties the assembly Web to the DLL and to the project folder that resolved
      // paths are rooted in.
      var outputs = new BreakpointsAndSessionTests.HostOutputs(new[] {new DebuggerOutputAssemblyInfo("Web", dll, project)});
      using (var loader = new MetadataLoader())
      {
        var manager = new RazorFilePathResolverManager(outputs);
        manager.CreateAndAddResolver(new DebuggerModuleMetadata(Load(loader, dll), File.ReadAllBytes(dll), true, FileSystemPath.Parse(dll)));
        var sep = Path.DirectorySeparatorChar;
        var relative = $"Views{sep}Home{sep}Index.cshtml";
        // An embedded view resolves to the project folder joined with its relative path; a view
        // with no resource and a non-view file both give null.
        Assert.Equal(Path.Combine(project, relative), manager.CompositeResolver.ResolveFileFullPath(relative));
        Assert.Null(manager.CompositeResolver.ResolveFileFullPath($"Views{sep}Home{sep}Other.cshtml"));
        Assert.Null(manager.CompositeResolver.ResolveFileFullPath("Program.cs"));
      }
    }
  }
}
