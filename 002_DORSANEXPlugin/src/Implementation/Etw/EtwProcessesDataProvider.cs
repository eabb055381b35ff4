/*
 * Republishes the machine's process start and stop events, which the session controller streams
 * into a memory-mapped storage file. StartProcessing must be called once: it starts the process
 * session on the storage file handle, opens the file, enters the first top-level section and
 * starts a polling loop. The loop runs ReadEvents on a scheduler group bound to the lifetime and
 * waits a second between passes, until ReadEvents reads the finished marker or the lifetime ends.
 * Each pass first picks up sections written since the last pass, then drains the event index and
 * fires the matching start or stop element for each entry.
 */
using System;
using System.Threading.Tasks;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Implementation.Etw.Sections;
using DORSANEX.Plugin.Interfaces;
using JetBrains.Annotations;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Common.Util.Tasks;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Implementation.Etw
{
  /// <summary>
  /// The process start and stop events of the machine, which the collector host streams into a file of
  /// the same storage format as a session's stream: a global section holding a process event section
  /// and the start and stop sections it refers to.
  /// </summary>
  [UsedImplicitly]
  public class EtwProcessesDataProvider : IEtwProcessesDataProvider
  {
    private static readonly ILogger ourLogger = Logger.GetLogger<EtwProcessesDataProvider>();
    /// <summary>
    /// The pause between passes that did not reach the finished marker.
    /// </summary>
    private static readonly TimeSpan ourIdleInterval = TimeSpan.FromMilliseconds(1000);

    private readonly Lifetime myLifetime;
    private readonly IEtwSessionController myEtwSessionController;
    private readonly IEtwStreamingStorage myEtwStreamingStorage;
    private readonly ICanScheduleTask myTaskScheduler;
    /// <summary>
    /// This enumerator and the three below persist across passes, so each poll resumes where the
    /// previous one stopped.
    /// </summary>
    private IReadonlySectionsEnumerator mySectionsEnumerator;
    private IStreamingSectionEnumerator<Event> myEventEnumerator;
    private IStreamingSectionEnumerator<ProcessStart> myProcessStartEnumerator;
    private IStreamingSectionEnumerator<ProcessStop> myProcessStopEnumerator;

    public EtwProcessesDataProvider(Lifetime lifetime, [NotNull] IPriorityTaskScheduler taskScheduler,
      [NotNull] IEtwSessionController etwSessionController)
    {
      myLifetime = lifetime;
      myEtwSessionController = etwSessionController ?? throw new ArgumentNullException(nameof(etwSessionController));
      myEtwStreamingStorage = new EtwStreamingStorage(lifetime);
      // A scheduler group on a nested async lifetime. Its token is what ends the polling loop.
      myTaskScheduler = taskScheduler.CreateGroup(new AsyncLifetime(lifetime, "EtwProcessesDataProvider processing lifetime"));

      OnProcessStart = new Signal<ProcessStart>(lifetime, "OnProcessStart");
      OnProcessStop = new Signal<ProcessStop>(lifetime, "OnProcessStop");
    }

    public ISignal<ProcessStart> OnProcessStart { get; }
    public ISignal<ProcessStop> OnProcessStop { get; }

    public void StartProcessing()
    {
      // The session writing into the storage file is started before the file is opened for reading
      // below.
      myEtwSessionController.DorsanexEtwController.CreateProcessSession(myLifetime, myEtwStreamingStorage.StorageFileHandle);

      var storage = MemoryMappedStorageFactory.OpenRead(myLifetime, myEtwStreamingStorage.StorageFileHandle, 0);
      var topLevelSections = storage.LoadSections(myLifetime);
      // The result of MoveNext is not checked; the first top-level section is taken as the global
      // section.
      topLevelSections.MoveNext();
      mySectionsEnumerator = topLevelSections.Current.CreateSection(myLifetime).LoadSections(myLifetime);

      // Not awaited, so StartProcessing returns at once. The loop logs its own end, whether
      // cancelled or failed.
      HandleStreamingAsync();
    }

    private async Task HandleStreamingAsync()
    {
      try
      {
        while (!myTaskScheduler.Lifetime.Token.IsCancellationRequested)
        {
          // Each pass runs on the scheduler. The result tells whether the finished marker was
          // read.
          var finished = await myTaskScheduler.Schedule(ec => ReadEvents()).ConfigureAwait(false);
          if (finished)
            return;
          // When the lifetime ends, the delay throws OperationCanceledException, which the catch
          // below turns into a verbose log.
          await Task.Delay(ourIdleInterval, myTaskScheduler.Lifetime.Token).ConfigureAwait(false);
        }
      }
      catch (OperationCanceledException)
      {
        ourLogger.Verbose("process streaming cancelled");
      }
      catch (Exception e)
      {
        ourLogger.Error(e, "process streaming aborted");
      }
    }

    /// <summary>
    /// Fires every event written so far; true once the stream has finished.
    /// </summary>
    private bool ReadEvents()
    {
      // Sections can appear between passes, and each newly listed section replaces the enumerator
      // of its kind. A section type not listed here throws and aborts streaming.
      while (mySectionsEnumerator.MoveNext())
      {
        var section = mySectionsEnumerator.Current.CreateSection(myLifetime);
        switch ((SectionType) mySectionsEnumerator.Current.Type)
        {
          case SectionType.EventIndexProcess:
            myEventEnumerator = new EventSection(myLifetime, section).GetEnumerator();
            break;
          case SectionType.ProcessStart:
            myProcessStartEnumerator = new ProcessStartSection(myLifetime, section).GetEnumerator();
            break;
          case SectionType.ProcessStop:
            myProcessStopEnumerator = new ProcessStopSection(myLifetime, section).GetEnumerator();
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }

      // Until the event index section exists there is nothing to fire, so the loop polls again.
      if (myEventEnumerator == null)
        return false;

      // The start and stop sections are read in step with the index: each index entry consumes the
      // next unread element of its section.
      while (myEventEnumerator.TryGetNext(out var currentEvent))
      {
        switch (currentEvent.Type)
        {
          case EventType.ProcessStart:
            OnProcessStart.Fire(ReadElement(myProcessStartEnumerator, currentEvent.Type));
            break;
          case EventType.ProcessStop:
            OnProcessStop.Fire(ReadElement(myProcessStopEnumerator, currentEvent.Type));
            break;
          // Any index entries after the marker are left unread.
          case EventType.StreamingFinished:
            return true;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }

      // The index is drained for now. More entries may be written before the next pass.
      return false;
    }

    /// <summary>
    /// Throws when the section has not appeared yet, or when it holds fewer elements than the index
    /// refers to. Either exception ends streaming with an error log.
    /// </summary>
    private static TElement ReadElement<TElement>(IStreamingSectionEnumerator<TElement> enumerator, EventType eventType)
    {
      if (enumerator == null)
        throw new ApplicationException($"{eventType} section not found");
      if (!enumerator.TryGetNext(out var element))
        throw new ApplicationException($"inconsistent storage, no {eventType} element");
      return element;
    }
  }
}
