/*
 * Presents one MDB method entry as a symbol method, with its token, its single source document,
 * sequence points from the entry's line-number table and a lazily built root local scope. The root
 * scope comes from MdbLocalScopeProcessor or falls back to a dummy scope, and it is always wrapped
 * so that it carries an import scope. When the underlying scope has none, the imports are gathered
 * by reading the method's source files from disk and collecting their using directives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.CompilerServices.SymbolWriter;
using Debugger.Common.PathResolution;
using Debugger.Common.Utils;
using Debugger.Common.ManagedSymbols;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Soft.MdbSymbols;

public class ManagedMdbSymbolMethod : IManagedSymbolMethod
{
  public readonly MethodEntry                   MethodEntry;
  private readonly IManagedSymbolReaderInternal myInternalReader;
  private readonly Lazy<IManagedLocalScope>     myLazyRootScope;
  private IReadOnlyList<IManagedSymbolDocument>  myDocuments;
  private IReadOnlyList<IManagedSequencePoint>   mySequencePoints;

  public ManagedMdbSymbolMethod([NotNull] MethodEntry methodEntry, [NotNull] IManagedSymbolReaderInternal internalReader)
  {
    MethodEntry = methodEntry;
    myInternalReader = internalReader;
    // The scope is built on the first RootScope read. If the processor's result comes back null
    // through Logger.Catch, the dummy scope spanning the whole method is used, so RootScope is
    // never null.
    myLazyRootScope = new Lazy<IManagedLocalScope>(() =>
      new RootScopeWrapper(Logger.Catch<IManagedLocalScope>(() =>
      {
        var localScopeProcessor = new MdbLocalScopeProcessor(this);
        return localScopeProcessor.GetRootScope();

      }) ?? new ManagedMdbLocalScopeDummy(this),
        this, internalReader.PathResolutionManager));
  }

  public uint Token => (uint) MethodEntry!.Token;

  public IReadOnlyList<IManagedSymbolDocument> Documents
  {
    get
    {
      if (myDocuments != null)
        return myDocuments;

      // A method belongs to its compile unit's source file, so the list holds exactly one
      // document. An index the reader cannot resolve throws and leaves nothing cached.
      var documentIndex = MethodEntry!.CompileUnit.SourceFile.Index;
      var document      = myInternalReader.GetDocument(documentIndex);
      if (document == null)
        throw new KeyNotFoundException($"Failed to GetDocument for index {documentIndex}");
      return myDocuments = global::Debugger.Common.Utils.CollectionUtil.WrapInArray(document);
    }
  }

  /// <summary>
  /// Each line-number entry becomes one sequence point in table order. The array is built once and
  /// reused.
  /// </summary>
  public IReadOnlyList<IManagedSequencePoint> SequencePoints => mySequencePoints ??=
    MethodEntry!.GetLineNumberTable().LineNumbers
      .Select(x => new ManagedMdbSequencePoint(x, myInternalReader)).ToArray<IManagedSequencePoint>();

  public IManagedLocalScope RootScope => myLazyRootScope.Value;
  /// <summary>
  /// No kickoff method, hoisted local scopes or async stepping data are produced here; all three
  /// are null.
  /// </summary>
  public uint? KickoffMethod => null;

  public StateMachineHoistedLocalScopesData StateMachineHoistedLocalScopes => null;

  public AsyncMethodSteppingInformationData AsyncMethodSteppingInformation => null;

  /// <summary>
  /// Forwards every member to the wrapped scope except ImportScope, which is fixed at construction.
  /// It is the wrapped scope's own import scope if it has one, otherwise a file-based one for the
  /// owner method.
  /// </summary>
  private class RootScopeWrapper : IManagedLocalScope
  {
    private readonly IManagedLocalScope myOriginScope;

    public RootScopeWrapper(IManagedLocalScope originScope, IManagedSymbolMethod ownerMethod, IPathResolutionManager pathConverter)
    {
      myOriginScope = originScope;
      ImportScope   = myOriginScope.ImportScope ?? new ImportScopeOnFiles(ownerMethod, pathConverter);
    }

    public int StartOffset => myOriginScope.StartOffset;
    public int EndOffset => myOriginScope.EndOffset;
    public IManagedLocalScope[] Children => myOriginScope.Children;
    public IManagedLocalVariable[] LocalVariables => myOriginScope.LocalVariables;
    public IManagedSymbolMethod Method => myOriginScope.Method;
    public IManagedLocalScope Parent => myOriginScope.Parent;
    public IManagedImportScope ImportScope { get; }
  }

  private class ImportScopeOnFiles : IManagedImportScope
  {
    private readonly IManagedSymbolMethod myOwnerMethod;
    private readonly IPathResolutionManager myPathConverter;
    private readonly Lazy<IReadOnlyList<IManagedImport>> myImports;

    public ImportScopeOnFiles(IManagedSymbolMethod ownerMethod, IPathResolutionManager pathConverter)
    {
      myOwnerMethod     = ownerMethod;
      myPathConverter   = pathConverter;
      myImports         = new Lazy<IReadOnlyList<IManagedImport>>(CalculateImportsFromDocuments);
    }

    /// <summary>
    /// Each source file is looked for first at the document's original URL, then at its user path
    /// or converted URL. A missing file contributes no imports, and an exception while reading is
    /// swallowed so that the document is skipped.
    /// </summary>
    private IReadOnlyList<IManagedImport> CalculateImportsFromDocuments()
    {
      var imports = new List<IManagedImport>();
      foreach (var symbolDocument in myOwnerMethod.Documents)
      {
        var readAllLines = Logger.CatchSilent(() =>
        {
          var file = FileSystemPath.TryParse(symbolDocument.Url.OriginUrl);
          if (!file.ExistsFile)
            file = FileSystemPath.TryParse(symbolDocument.Url.ResolveUserPathOrConvertUrl(myPathConverter).Path);
          if (!file.ExistsFile)
            return EmptyArray<string>.Instance;
          return File.ReadAllLines(file.FileAccessPath);
        }, null);
        if (readAllLines == null) continue;

        var fileImports = readAllLines.SelectNotNull(line =>
        {
          // Only single-line directives ending in ';' are taken. "  using System.Linq;" is trimmed
          // before the namespace is cut out, so indented directives yield "System.Linq".
          if (line.Trim().StartsWith("using ") && line.EndsWith(";"))
          {
            // The text between "using " and the final ';' is kept. For the 18-character "using
            // System.Linq;" that is 18 - 6 - 1 = 11 characters from position 6.
            var sub = line.Trim().Substring("using ".Length,
              line.Trim().Length - "using ".Length - 1);
            return new ManagedImport(null, sub, null, MetadataToken.Nil);
          }

          return null;
        });
        imports.AddRange(fileImports);
      }

      return imports;
    }

    /// <summary>
    /// Never assigned, so the file-based import scope has no parent.
    /// </summary>
    public IManagedImportScope Parent { get; }
    public IReadOnlyList<IManagedImport> Imports => myImports.Value;
  }
}
