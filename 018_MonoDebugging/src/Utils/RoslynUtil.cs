/*
 * Runs a one-off compilation of a tiny program that uses a LINQ lambda, so Roslyn's parsing,
 * binding and emitting run once before real use. The step is skipped when the framework check
 * fails, and any failure is only logged as a warning.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Autofac;
using Mono.Debugging.Autofac;
using Mono.Debugging.BindingRedirects;
using Mono.Debugging.Client;
using JetBrains.Annotations;
using JetBrains.DataFlow;

namespace Mono.Debugging.Utils
{
  public static partial class RoslynUtil
  {
    /// <summary>
    /// See https://github.com/dotnet/roslyn/issues/9029
    /// </summary>
    public static void WarmUpRoslyn(ILogger logger)
    {
      if(!IsCorrectVersionFrameworkForLambda.Value)
        return;
      // Declared outside the try so the finally block can dispose whichever metadata objects were
      // created, even if the second load throws.
      AssemblyMetadata systemAssembly = null, systemLinqAssembly = null;

      var tree = CSharpSyntaxTree.ParseText(@"
using System;
using System.Linq;
public class Lambda
{
	public static void Main()
	{
		default(int[]).Select(x=>-x);	
	}
}");
      try
      {
        // References come from the files of the running runtime's core and LINQ assemblies, which
        // are all the snippet needs.
        systemAssembly = AssemblyMetadata.CreateFromFile(typeof(object).Assembly.Location);
        systemLinqAssembly = AssemblyMetadata.CreateFromFile(typeof(Enumerable).Assembly.Location);
        var compilation = CSharpCompilation.Create(
          "WarmUp",
          new[]
          {
            tree
          },
          new[]
          {
            systemAssembly.GetReference(), systemLinqAssembly.GetReference()
          });
        var errors = compilation.GetDiagnostics();
        // Emitting into memory drives code generation without writing a file; the bytes are
        // discarded with the stream.
        using (var ms = new MemoryStream())
        {
          var emitResult = compilation.Emit(ms);
          var compilationErrors = emitResult.Diagnostics.Select(x => x.GetMessage()).ToArray();
        }
        logger.Info("Roslyn warmed up");
      }
      catch (Exception e)
      {
        logger.Warn(e, ExceptionOrigin.CurrentCodebase, "Roslyn did not warm up");
      }
      finally
      {
        systemAssembly?.Dispose();
        systemLinqAssembly?.Dispose();
      }
      
    }
  }
}
