using System;
using DORSANEX.Plugin.Metadata;
using JetBrains.Diagnostics;

namespace DORSANEX.Plugin.Implementation.ActualIssuesService
{
  /*
    We only check the method-level integrity
    That's why we aggregate the lines
    Imagine this stacktrace:
      Module+Module+!CLASS2::AnotherMethod+20b
      Module+Module+!CLASS1::Method+50b
      Module+Module+!CLASS1::Method+10b
    The 10 and 20 offsets are equivalent in this case,
    as they both belong to the same method.
  */
  public struct StacktraceEntry
  {
    public string ModuleName;
    /// <summary>
    /// The MVID tells apart rebuilt modules that share a name.
    /// </summary>
    public Guid ModuleMVID;
    
    public string MethodName;
    /// <summary>
    /// Matching uses name and hash per method, not per IL offset, so several frames in one method
    /// collapse to one entry.
    /// </summary>
    public long MethodHash;
  }
}
