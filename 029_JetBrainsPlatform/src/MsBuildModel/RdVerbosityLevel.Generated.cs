/*
 * Verbosity levels numbered from Quiet at 0 to Diagnostic at 4, the same numbers MSBuild's
 * LoggerVerbosity uses, so integer casts between them line up.
 */
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;

namespace JetBrains.Platform.MsBuildModel
{
public enum RdVerbosityLevel
{
  Quiet = 0,
  Minimal = 1,
  Normal = 2,
  Detailed = 3,
  Diagnostic = 4,
}
}
