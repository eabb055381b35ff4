// Stand-in for the IDE back end's background tasks (JetBrains.ReSharper.Host.Features.BackgroundTasks
// .RiderBackgroundTaskBuilder): a progress task shown in the front end's status bar, built from its texts or from a
// progress indicator. Plain: it keeps what it is given.
using JetBrains.Application.Progress;

namespace JetBrains.ReSharper.Host.Features.BackgroundTasks
{
  public class RiderBackgroundTaskBuilder
  {
    public static RiderBackgroundTaskBuilder Create() => new RiderBackgroundTaskBuilder();

    public static RiderBackgroundTaskBuilder FromProgressIndicator(IProgressIndicatorModel progress) => new RiderBackgroundTaskBuilder {Progress = progress};

    public IProgressIndicatorModel Progress { get; private set; }

    public string Title { get; private set; }
    public string Header { get; private set; }
    public bool IsCancelable { get; private set; } = true;
    public bool IsIndeterminate { get; private set; }

    public RiderBackgroundTaskBuilder WithTitle(string title)
    {
      Title = title;
      return this;
    }

    public RiderBackgroundTaskBuilder WithHeader(string header)
    {
      Header = header;
      return this;
    }

    public RiderBackgroundTaskBuilder AsNonCancelable()
    {
      IsCancelable = false;
      return this;
    }

    public RiderBackgroundTaskBuilder AsIndeterminate()
    {
      IsIndeterminate = true;
      return this;
    }

    public override string ToString() => $"{Title}: {Header}";
  }
}
