/*
 * Accumulates source file names over several calls, then builds a TypeLoadFilter from them.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;

namespace Mono.Debugging.Soft.TypeLoadHelp;

public class TypeLoadFilterBuilder
{
  private readonly List<string> mySourceFiles = new List<string>();

  [NotNull]
  public TypeLoadFilterBuilder WithSourceFiles([NotNull, ItemNotNull] params string[] sourceFiles)
  {
    mySourceFiles.AddRange(sourceFiles);

    return this;
  }

  [NotNull]
  public TypeLoadFilterBuilder WithSourceFiles([NotNull, ItemNotNull] params FileSystemPath[] sourceFiles)
  {
    // Only each path's Name is kept.
    mySourceFiles.AddRange(sourceFiles.Select(x => x.Name));

    return this;
  }

  [NotNull]
  public TypeLoadFilter Build()
    => TypeLoadFilter.Create(mySourceFiles.ToArray());
}
