using JetBrains.Annotations;

namespace Mono.Debugging.Client
{
  /// <summary>
  /// Gives the checker that compares a source file with the checksum its symbols record, with the back end's
  /// reading of the stored checksums.
  /// </summary>
  public interface ISourceHashCheckerProvider
  {
    [NotNull] SourceHashChecker GetSourceHashChecker();
  }
}
