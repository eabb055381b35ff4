/*
 * Two-value placement choice, Top or Bottom; Top is 0, so an unset field defaults to Top.
 */
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;

namespace JetBrains.Platform.MsBuildModel
{
public enum RdAddImportLocation
{
  Top = 0,
  Bottom = 1,
}
}
