/*
 * Kinds of build event, from error to console output; None is 0, so a default-initialized value
 * carries no kind.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;

namespace JetBrains.Platform.MsBuildModel
{
public enum RdBuildEventType
{
  None = 0,
  Error = 1,
  Warning = 2,
  Message = 3,
  Status = 4,
  Console = 5,
}
}
