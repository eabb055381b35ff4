// Stand-in for the IDE platform's licensing constants (JetBrains.Application.BuildScript.UltimateLicensingConstants):
// the build date that a subscription licence must cover. Plain: the licensing is not rebuilt; the date lies past every
// subscription, so a check against it refuses.
using System;

namespace JetBrains.Application.BuildScript
{
  public static class UltimateLicensingConstants
  {
    public static readonly DateTime ProductBuiltDateUsedForSubscriptionCheck = DateTime.MaxValue;
  }
}
