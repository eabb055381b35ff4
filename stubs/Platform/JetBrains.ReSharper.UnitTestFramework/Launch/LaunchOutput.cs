// Stand-in for the IDE's unit-test framework (a launch and its runs): the host makes a launch for a host provider in a
// solution, with its runs, each with its elements, strategy and runtime, and sets the outcome. Plain data.
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework.Strategy;

namespace JetBrains.ReSharper.UnitTestFramework.Launch
{
  /// <summary>Keeps the messages written to it.</summary>
  public class LaunchOutput : ILaunchOutput
  {
    public List<string> Messages { get; } = new List<string>();

    public void Error(string message)
    {
      lock (Messages) Messages.Add("ERROR: " + message);
    }

    public void LogMessage(JetBrains.Util.LoggingLevel level, string message)
    {
      lock (Messages) Messages.Add(level + ": " + message);
    }
  }
}
