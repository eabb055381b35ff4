/*
 * Start settings for debugging a CoreCLR dump: the data reader, CLR info, symbol locator and
 * symbol paths go to the base dump start info, and the CoreCLR debug files are kept here.
 */
using System.Collections.Generic;
using Mono.Debugging.Client.StartInfos;
using JetBrains.Debugger.CorApi.Pinvoke;
using JetBrains.Util;
using Microsoft.Diagnostics.Runtime;
using Microsoft.Diagnostics.Runtime.Utilities;

namespace Mono.Debugging.Win32.StartInfos
{
  public class CoreClrDebugDumpStartInfo : DebugDumpStartInfo
  {
    public CoreClrDebugFiles DebugFiles { get; }

    public CoreClrDebugDumpStartInfo(IDataReader dataReader, ClrInfo clrInfo, ISymbolLocator symbolLocator, CoreClrDebugFiles debugFiles, IReadOnlyCollection<FileSystemPath> symbols) : base(dataReader, clrInfo, symbolLocator, symbols)
    {
      DebugFiles = debugFiles;
    }
  }
}
