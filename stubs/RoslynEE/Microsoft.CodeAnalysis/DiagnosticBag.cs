// Stand-in for a Roslyn internal (Microsoft.CodeAnalysis.DiagnosticBag): the diagnostics gathered while compiling an
// expression.
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Microsoft.CodeAnalysis
{
  public sealed class DiagnosticBag
  {
    private readonly List<Diagnostic> myDiagnostics = new List<Diagnostic>();

    /// <summary>
    /// Each call makes a new bag here; Roslyn takes one from a shared pool, and ToReadOnlyAndFree
    /// returns it to that pool.
    /// </summary>
    public static DiagnosticBag GetInstance() => new DiagnosticBag();

    public void Add(Diagnostic diagnostic)
    {
      lock (myDiagnostics) myDiagnostics.Add(diagnostic);
    }

    public void AddRange(IEnumerable<Diagnostic> diagnostics)
    {
      lock (myDiagnostics) myDiagnostics.AddRange(diagnostics);
    }

    public bool HasAnyErrors()
    {
      lock (myDiagnostics) return myDiagnostics.Any(x => x.Severity == DiagnosticSeverity.Error);
    }

    /// <summary>The diagnostics, after which the bag is emptied.</summary>
    public ImmutableArray<Diagnostic> ToReadOnlyAndFree()
    {
      lock (myDiagnostics)
      {
        var result = myDiagnostics.ToImmutableArray();
        myDiagnostics.Clear();
        return result;
      }
    }

    public override string ToString()
    {
      lock (myDiagnostics) return string.Join("\n", myDiagnostics);
    }
  }
}
