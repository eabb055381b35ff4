using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Debugger.Common;
using Debugger.Common.CallStacks;
using Debugger.Common.EnC;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.OutputAssemblies;
using Debugger.Common.PathResolution;
using Debugger.Common.SymReaders;
using JetBrains.Metadata.Debug;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Autofac.AssembliesProviders;
using Mono.Debugging.Evaluation.TypeResolution;
using Mono.Debugging.ExternalProviders;
using Mono.Debugging.Win32;

namespace CorDebugger
{
  /// <summary>
  /// Does the IDE's part for the ICorDebug back end where no CLR debugging is possible: composes a .NET Core debugger
  /// session, asks its runtime locator for the runtime folder of the running .NET program whose pid is given, and
  /// remaps an active statement of this program's Sample.Compute (old IL offset, version 1) across an EnC delta that
  /// moves it to the statement on the given line.
  /// Usage: CorDebugger &lt;pid&gt; [&lt;old IL offset&gt; &lt;new line&gt;]
  /// </summary>
  internal static class Program
  {
    private static int Main(string[] args)
    {
      if (args.Length < 1 || !int.TryParse(args[0], out var pid))
      {
        Console.Error.WriteLine("Usage: CorDebugger <pid of a running .NET program> [<old IL offset> <new line>]");
        return 2;
      }

      var assemblies = new CachedAssembliesProvider(new MarkedAssembliesProvider(typeof(CorDebuggerSession).Assembly, Logger.GetLogger("example"))).GetAssemblies();
      var builder = new ContainerBuilder();
      builder.RegisterModule(JetLoggingModule.Instance);
      builder.RegisterModule(new JetLifetimeModule());
      builder.RegisterModule(new GlobalComponentsModule(assemblies));
      using (var container = builder.Build())
      using (var scope = container.BeginLifetimeScope(b =>
      {
        b.RegisterModule(JetLoggingModule.Instance);
        b.RegisterModule(new SessionComponentsModule(GenericCoreClrDebuggerType.Instance, assemblies));
        b.RegisterInstance(new HostOutputAssemblies()).As<IOutputAssembliesProvider>();
        b.RegisterInstance(new HostTypeResolver()).As<IExternalTypeResolver>();
        b.RegisterInstance(new HostDecompiler()).As<ITypeDebugInfoProvider>();
        b.RegisterInstance(new HostExpressionRanges()).As<IExpressionRangeProvider>();
      }))
      {
        var session = scope.Resolve<GenericCoreClrDebuggerSession>();

        var runtime = session.BinariesLocator.GetCoreClrBinariesDirectoryForProcess(pid);
        Console.WriteLine(runtime == null ? $"No .NET runtime found in process {pid}" : $"Process {pid} runs the .NET runtime from {runtime.FullPath}");

        var (reader, method) = OpenCompute();
        var points = method.SequencePoints.Where(p => !p.IsHidden).ToList();
        Console.WriteLine($"Sample.Compute (token 0x{method.Token:X8}) statements:");
        foreach (var point in points)
          Console.WriteLine($"  IL_{point.Offset:X4}  line {point.StartLine}:{point.StartColumn}-{point.EndLine}:{point.EndColumn}");

        var first = points.First();
        var oldOffset = args.Length > 1 ? int.Parse(args[1]) : first.Offset;
        var newLine = args.Length > 2 ? int.Parse(args[2]) : points.Last().StartLine;
        var old = points.Last(p => p.Offset <= oldOffset);
        var oldNext = points.FirstOrDefault(p => p.Offset > old.Offset)?.Offset ?? old.Offset;
        var target = points.FirstOrDefault(p => p.StartLine == newLine);
        if (target == null)
        {
          Console.Error.WriteLine($"No statement of Sample.Compute starts on line {newLine}");
          return 2;
        }

        // The delta the compiler would hand over: the statement the thread stood on in version 1 is now the one on newLine.
        var mvid = Guid.NewGuid();
        const int threadId = 1;
        var statement = new ActiveStatementDelta(mvid, new InstructionId(new ActiveMethod(mvid, method.Token, 1u), old.Offset, oldNext),
          new PositionSpan(target.StartLine, target.StartColumn, target.EndLine, target.EndColumn),
          ActiveStatementFlags.IsLeafFrame | ActiveStatementFlags.MethodUpToDate, threadId);
        var delta = new EnCDelta(mvid, new byte[0], new byte[0], new byte[0], new[] {statement});

        var remapping = session.ActiveStatementsRemappingManager;
        foreach (var activeStatement in delta.ActiveStatements)
          if (!remapping.Update(activeStatement, reader))
            Console.WriteLine("The delta's statement was not found in the symbols");
        if (remapping.TryGetNewRemappingData(mvid, method.Token, threadId, oldOffset, 1, out var data) &&
            remapping.TryGetNewPositionSpan(mvid, method.Token, threadId, oldOffset, 1, out var span))
        {
          Console.WriteLine($"Active statement at IL_{oldOffset:X4} (version 1) resumes at IL_{data.NewIlOffset:X4}, line {span.StartLine}, " +
                            (data.IsLeaf ? "leaf frame" : "non-leaf frame"));
          return 0;
        }
        Console.WriteLine($"IL_{oldOffset:X4} is not in an active statement of the delta");
        return 1;
      }
    }

    private static (IManagedSymbolReader, IManagedSymbolMethod) OpenCompute()
    {
      var location = FileSystemPath.Parse(typeof(Program).Assembly.Location);
      var data = new SymManagedReaderFactory(Lifetime.Eternal).CreateManagedSymbolReaderForAssembly(Lifetime.Eternal, location,
        DebugSymbolsKind.Pdb, null, new PathResolutionManager(Enumerable.Empty<ISymbolToUserPathResolver>()));
      using (var loader = new MetadataLoader())
      {
        var token = loader.LoadFrom(location).GetTypes().Single(t => t.Name == nameof(Sample))
          .GetMethods().Single(m => m.Name == nameof(Sample.Compute)).Token.Value;
        return (data.Reader, data.Reader.GetMethod(token));
      }
    }

    /// <summary>The IDE's list of the solution's output assemblies (host stand-in): none.</summary>
    private sealed class HostOutputAssemblies : IOutputAssembliesProvider
    {
      private readonly IOutputAssembliesInfo myInfo = new OutputAssembliesInfo(new DebuggerOutputAssemblyInfo[0]);
      public Task<IOutputAssembliesInfo> GetOutputAssemblies() => Task.FromResult(myInfo);
      public Task<IOutputAssembliesInfo> GetOutputAssemblies(TimeSpan timeout) => Task.FromResult(myInfo);
      public IOutputAssembliesInfo CachedOutputAssembliesInfo => myInfo;
    }

    /// <summary>The IDE's decompiler (host stand-in): it makes no sources.</summary>
    private sealed class HostDecompiler : ITypeDebugInfoProvider
    {
      public Task<ExtendedDebugData> GetTypeDebugInfoFromToken(FileSystemPath modulePath, uint token) => Task.FromResult<ExtendedDebugData>(null);
      public Task<ExtendedDebugData> GetTypeDebugInfoFromDocument(FileSystemPath documentPath) => Task.FromResult<ExtendedDebugData>(null);
      public FileSystemPath GetDebugDataDirectoryCache() => FileSystemPath.Empty;
    }

    /// <summary>The IDE's resolution of type names in the source (host stand-in): it knows none.</summary>
    private sealed class HostTypeResolver : IExternalTypeResolver
    {
      public string ResolveType(string identifier, SourceLocation location) => null;
    }

    /// <summary>The IDE's view of the source's call sites (host stand-in): it knows none.</summary>
    private sealed class HostExpressionRanges : IExpressionRangeProvider
    {
      public IReadOnlyList<ExpressionCallSite> GetExpressionListForRange(string path, int startLine, int startColumn, int endLine, int endColumn) => null;
      public ExpressionRange GetExpressionRangeForStartOffset(string path, int startLine, int startColumn) => ExpressionRange.Empty;
    }
  }

  /// <summary>The method whose active statement the example remaps.</summary>
  public static class Sample
  {
    public static int Compute(int a, int b)
    {
      var sum = a + b;
      var twice = sum * 2;
      return twice - a;
    }
  }
}
