/*
 * Output kinds Error, Warning and Message with no None entry, so a default-initialized value reads
 * as Error.
 */
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;

namespace JetBrains.Platform.MsBuildModel
{
public enum RdOutputEventType
{
  Error = 0,
  Warning = 1,
  Message = 2,
}
}
