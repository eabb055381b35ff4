/*
 * Four forwarding loggers that differ only in the message importance they pass to
 * BuildEventArgsFilter: null, High, Normal or Low.
 */
using JetBrains.Annotations;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  public class ForwardingLoggeWithoutMessages : ForwardingLoggerBase
  {
    protected override MessageImportance? Importance
    {
      // Null is passed to the filter as it is, and the filter alone decides which messages, if
      // any, pass at that importance.
      get { return null; }
    }
  }

  public class ForwardingLoggerWithHighImportance : ForwardingLoggerBase
  {
    protected override MessageImportance? Importance
    {
      get { return MessageImportance.High; }
    }
  }

  public class ForwardingLoggerWithNormalImportance : ForwardingLoggerBase
  {
    protected override MessageImportance? Importance
    {
      get { return MessageImportance.Normal; }
    }
  }

  public class ForwardingLoggerWithLowImportance : ForwardingLoggerBase
  {
    protected override MessageImportance? Importance
    {
      get { return MessageImportance.Low; }
    }
  }
}
