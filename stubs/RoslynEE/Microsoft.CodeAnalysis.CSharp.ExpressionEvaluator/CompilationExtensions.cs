// Stand-in for Roslyn expression evaluator internals (compilation extensions): finding a module of a compilation by
// its MVID, a method by its token, and the IL body of a method.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis.CSharp.Symbols.Metadata.PE;

namespace Microsoft.CodeAnalysis.CSharp.ExpressionEvaluator
{
  public static class CompilationExtensions
  {
    /// <summary>The files of the modules found by <see cref="GetModule"/>, by MVID.</summary>
    internal static readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, string> ModuleFiles = new System.Collections.Concurrent.ConcurrentDictionary<Guid, string>();

    /// <summary>The module of the compilation's references with that MVID; null when none has it.</summary>
    public static IModuleSymbol GetModule(this CSharpCompilation compilation, Guid mvid)
    {
      foreach (var reference in compilation.References)
      {
        if (!(compilation.GetAssemblyOrModuleSymbol(reference) is IAssemblySymbol assembly)) continue;
        foreach (var module in assembly.Modules)
        {
          var metadata = module.GetMetadata();
          if (metadata == null || metadata.GetModuleVersionId() != mvid) continue;
          if (reference is PortableExecutableReference peReference && peReference.FilePath != null)
          {
            ModuleFiles[mvid] = peReference.FilePath;
          }
          return module;
        }
      }
      return null;
    }

    /// <summary>The method with the token in the module with the MVID.</summary>
    public static PEMethodSymbol GetSourceMethod(this CSharpCompilation compilation, Guid mvid, MethodDefinitionHandle handle)
    {
      var module = compilation.GetModule(mvid) ?? throw new ArgumentException($"No module {mvid} among the references");
      var method = new MetadataSymbolResolver(compilation, module).GetMethod(handle);
      return method == null ? throw new ArgumentException($"No method 0x{MetadataTokens.GetToken(handle):X8} in module {mvid}") : new PEMethodSymbol(method);
    }

    extension(ModuleMetadata metadata)
    {
      public MetadataReader MetadataReader => metadata.GetMetadataReader();

      /// <summary>The module's PE image, for its method bodies.</summary>
      public ModuleImage Module => new ModuleImage(metadata);
    }
  }

  /// <summary>
  /// The PE image of a module, for reading method bodies: through the module's own PE reader (Roslyn's internal
  /// PEModule.GetMethodBodyOrThrow), else from the file the module was found in.
  /// </summary>
  public sealed class ModuleImage
  {
    private static readonly System.Reflection.PropertyInfo ourModuleProperty =
      typeof(ModuleMetadata).GetProperty("Module", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    private readonly ModuleMetadata myMetadata;

    public ModuleImage(ModuleMetadata metadata)
    {
      myMetadata = metadata;
    }

    public MethodBodyBlock GetMethodBodyOrThrow(MethodDefinitionHandle handle)
    {
      var peModule = ourModuleProperty?.GetValue(myMetadata);
      var method = peModule?.GetType().GetMethod("GetMethodBodyOrThrow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
        null, new[] {typeof(MethodDefinitionHandle)}, null);
      if (method != null)
      {
        try
        {
          return (MethodBodyBlock) method.Invoke(peModule, new object[] {handle});
        }
        catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
        {
          throw e.InnerException;
        }
      }

      if (!CompilationExtensions.ModuleFiles.TryGetValue(myMetadata.GetModuleVersionId(), out var file))
        throw new BadImageFormatException("The module has no image to read method bodies from");
      using (var peReader = new PEReader(new MemoryStream(File.ReadAllBytes(file))))
      {
        var reader = peReader.GetMetadataReader();
        var rva = reader.GetMethodDefinition(handle).RelativeVirtualAddress;
        if (rva == 0) throw new BadImageFormatException("The method has no body");
        return peReader.GetMethodBody(rva);
      }
    }
  }
}
