/*
 * Compiles one C# source into a dll and a portable PDB inside a new temp folder, so the symbol
 * tests read a real debuggee's symbols. The source is written to disk and parsed under that same
 * path, so the PDB's document entry points at a file that exists. Debug optimization is the
 * default, so statements keep their own sequence points.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;

namespace Debugger.Common.Tests
{
  /// <summary>Compiles C# source into a dll with a portable PDB in a fresh temp folder, as a debuggee would be built.</summary>
  public static class TestAssemblyBuilder
  {
    public sealed class Built
    {
      public string Directory;
      public string DllPath;
      public string PdbPath;
      public string SourcePath;
      public byte[] Image;
    }

    public static Built Build(string name, string source, bool optimize = false)
    {
      // Each call gets its own GUID-named folder, so builds do not overwrite one another.
      var directory = Path.Combine(Path.GetTempPath(), "h018-tests", Guid.NewGuid().ToString("N"));
      System.IO.Directory.CreateDirectory(directory);
      var sourcePath = Path.Combine(directory, name + ".cs");
      File.WriteAllText(sourcePath, source);

      var tree = CSharpSyntaxTree.ParseText(source, path: sourcePath, encoding: System.Text.Encoding.UTF8);
      var runtime = Path.GetDirectoryName(typeof(object).Assembly.Location);
      // Adds the core library plus System and System.Core from the runtime folder; the File.Exists
      // filter drops whichever of them is absent on the current runtime.
      var references = new[] { typeof(object).Assembly.Location, Path.Combine(runtime, "System.dll"), Path.Combine(runtime, "System.Core.dll") }
        .Where(File.Exists).Select(x => (MetadataReference) MetadataReference.CreateFromFile(x));
      var compilation = CSharpCompilation.Create(name, new[] { tree }, references,
        new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
          optimizationLevel: optimize ? OptimizationLevel.Release : OptimizationLevel.Debug, allowUnsafe: true));

      var dllPath = Path.Combine(directory, name + ".dll");
      var pdbPath = Path.Combine(directory, name + ".pdb");
      using (var dll = File.Create(dllPath))
      using (var pdb = File.Create(pdbPath))
      {
        var result = compilation.Emit(dll, pdb, options: new EmitOptions(debugInformationFormat: DebugInformationFormat.PortablePdb, pdbFilePath: pdbPath));
        // A failed emit throws with every diagnostic, one per line.
        if (!result.Success)
          throw new InvalidOperationException(string.Join(Environment.NewLine, result.Diagnostics));
      }
      // The image is read only after the using block has closed both streams.
      return new Built { Directory = directory, DllPath = dllPath, PdbPath = pdbPath, SourcePath = sourcePath, Image = File.ReadAllBytes(dllPath) };
    }
  }
}
