/*
 * Log levels numbered upward from OFF at 0 to TRACE at 6, so a higher number always means a more
 * verbose level.
 */
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;

namespace JetBrains.Platform.MsBuildModel
{
public enum RdLoggingLevel
{
  OFF = 0,
  FATAL = 1,
  ERROR = 2,
  WARN = 3,
  INFO = 4,
  VERBOSE = 5,
  TRACE = 6,
}
}
