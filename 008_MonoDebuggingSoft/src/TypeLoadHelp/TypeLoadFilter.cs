/*
 * Holds the source file names that a type load is limited to; an instance comes from the
 * constructor, from Create, or from TypeLoadFilterBuilder.
 */
using System.Collections.Generic;

namespace Mono.Debugging.Soft.TypeLoadHelp;

using JetBrains.Annotations;

public class TypeLoadFilter
{
  [NotNull, ItemNotNull]
  public IReadOnlyCollection<string> SourceFiles { get; }

  public TypeLoadFilter([NotNull, ItemNotNull] IReadOnlyCollection<string> sourceFiles)
  {
    SourceFiles = sourceFiles;
  }

  [NotNull]
  public static TypeLoadFilter Create([NotNull, ItemNotNull] IReadOnlyCollection<string> sourceFiles)
    => new TypeLoadFilter(sourceFiles);
}
