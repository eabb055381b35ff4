// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.ClientControllerInfo): which
// client controller a test runner loads, from which assembly, and the assemblies it needs beside it. Plain data.
using System.Collections.Generic;
using JetBrains.Util;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public class ClientControllerInfo
  {
    public ClientControllerInfo(FileSystemPath codeBase, string typeName, IReadOnlyList<FileSystemPath> additionalCodeBases)
    {
      CodeBase = codeBase;
      TypeName = typeName;
      AdditionalCodeBases = additionalCodeBases;
    }

    public FileSystemPath CodeBase { get; }
    public string TypeName { get; }
    public IReadOnlyList<FileSystemPath> AdditionalCodeBases { get; }
  }
}
