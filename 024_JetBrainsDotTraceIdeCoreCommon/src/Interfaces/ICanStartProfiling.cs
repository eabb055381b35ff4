using JetBrains.Common.Util.DataPipes;

namespace JetBrains.DotTrace.Ide.Core.Common.Interfaces
{
  /// <summary>
  /// Whether a new profiling may start now.
  /// </summary>
  public interface ICanStartProfiling
  {
    bool CanStart();

    IDataProvider<bool> CanStartProvider { get; }
  }

  /// <summary>
  /// The manual switch of <see cref="ICanStartProfiling"/>, which the IDE's front end turns off to block starting.
  /// </summary>
  public interface ICanStartProfilingFacade
  {
    void SetCanStart(bool enabled);
  }
}
