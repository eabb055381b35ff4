/*
 * Wraps a PDB debug method, exposing its token, kickoff method, documents, sequence points, root
 * local scope and async stepping data. Documents, sequence points and the root scope are built
 * lazily through the shared internal reader and cached in fields, so each is built at most once
 * per wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using JetBrains.Util;

namespace Debugger.Common.ManagedSymbols.PdbSymbols;

public class ManagedPdbSymbolMethod : IManagedSymbolMethod
{
  [NotNull]
  private readonly IManagedPdbSymbolReaderInternal myInternalReader;
  [NotNull]
  private readonly DebugMethod myMethod;
  [CanBeNull]
  private IManagedSymbolDocument[] myDocuments;
  [CanBeNull]
  private IManagedSequencePoint[] mySequencePoints;
  [CanBeNull]
  private IManagedLocalScope myLocalScope;

  public ManagedPdbSymbolMethod([NotNull] DebugMethod method, [NotNull] IManagedPdbSymbolReaderInternal internalReader)
  {
    myMethod = method;
    myInternalReader = internalReader;
  }

  public uint Token => myMethod.Token.Value;

  public uint? KickoffMethod
  {
    get
    {
      var kickoffMethod = myMethod.KickoffMethod;
      // Unwraps the nullable token to its raw value, giving null when the method has no kickoff
      // method.
      return kickoffMethod == null ? null : kickoffMethod.Value.Value;
    }
  }

  public IReadOnlyList<IManagedSymbolDocument> Documents
  {
    get
    {
      if (myDocuments != null)
        return myDocuments;
      // Indices the reader cannot resolve are dropped, so the list can be shorter than
      // SequencePointsDocumentIndices.
      myDocuments = myMethod.SequencePointsDocumentIndices
        .SelectNotNull(index => myInternalReader.GetDocument(index))
        .ToArray();
      return myDocuments;
    }
  }

  public IReadOnlyList<IManagedSequencePoint> SequencePoints => mySequencePoints ??
                                               (mySequencePoints = myMethod.SequencePoints
                                                 .Select(x => new ManagedPdbSequencePoint(x, myInternalReader))
                                                 .ToArray());

  public IManagedLocalScope RootScope => myLocalScope ?? (myLocalScope = new ManagedPdbLocalScope(myMethod.RootScope, myInternalReader));

  public StateMachineHoistedLocalScopesData StateMachineHoistedLocalScopes => myMethod.StateMachineHoistedLocalScopes;

  public AsyncMethodSteppingInformationData AsyncMethodSteppingInformation => myMethod.AsyncMethodSteppingInformation;
}
