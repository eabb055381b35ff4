/*
 * None takes 0, then High 1, Normal 2, Low 3: each is one above MSBuild's MessageImportance number
 * for the same name.
 */
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;

namespace JetBrains.Platform.MsBuildModel
{
public enum RdMessageImportance
{
  None = 0,
  High = 1,
  Normal = 2,
  Low = 3,
}
}
