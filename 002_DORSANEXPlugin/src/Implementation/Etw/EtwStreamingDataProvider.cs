/*
 * Reads a growing memory-mapped ETW storage file step by step and republishes its records through
 * signals. StartProcessing opens the storage, takes its first top-level section as the global
 * section and keeps an enumerator over that section's nested sections. HandleStreamingAsync then
 * polls on a private scheduler group: first for the session header, then, if the header asks for
 * it, the rundown phase until CompleteRundown, then the runtime phase until a StreamingFinished
 * event. Each scheduled poll first takes up any new sections and then walks the event index. Each
 * event also pulls one record from the matching per-type enumerator. Three lifetimes split
 * ownership: data access covers the storage and sections, streaming backs the public Lifetime, and
 * the scheduler lifetime stops the polling loops.
 */
using System;
using System.Threading.Tasks;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Implementation.Etw.Sections;
using DORSANEX.Plugin.Interfaces;
using JetBrains.Annotations;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Common.Util.Tasks;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Implementation.Etw
{
  /// <summary>
  /// Read-only consumer of the storage: it never writes to it and only emits signals. All reads and
  /// signal fires run as tasks of one scheduler group, so subscribers are called from those tasks.
  /// </summary>
  [UsedImplicitly]
  public class EtwStreamingDataProvider : IEtwStreamingDataProvider, IEtwStreamingLifetime
  {
    /// <summary>
    /// Caps the number of events handled by one scheduled task. When the cap is reached the task
    /// returns MoreEvents and the loop schedules the next batch at once, with no delay.
    /// </summary>
    private const int EventsPerTask = 1000;
    
    [NotNull]
    private readonly IEtwStreamingStorage myEtwStreamingStorage;
    
    /// <summary>
    /// Measured from myHeaderBeginAwaitTimestamp, which StartProcessing sets just before polling
    /// begins.
    /// </summary>
    private static readonly TimeSpan ourHeaderAwaitTimeout = TimeSpan.FromSeconds(20);

    private static readonly ILogger ourLogger = Logger.GetLogger<EtwStreamingDataProvider>();
    /// <summary>
    /// Each idle interval is the wait after a poll that found nothing to read. The header is polled
    /// every 100 ms; the rundown and runtime phases are polled every second.
    /// </summary>
    private static readonly TimeSpan ourHeaderIdleInterval = TimeSpan.FromMilliseconds(100);
    private static readonly TimeSpan ourRundownIdleInterval = TimeSpan.FromMilliseconds(1000);
    private static readonly TimeSpan ourRuntimeIdleInterval = TimeSpan.FromMilliseconds(1000);

    /// <summary>
    /// Group created from the injected scheduler with its own lifetime. Its Lifetime.Token is
    /// checked by every polling loop and passed to each Task.Delay, so ending the group stops all
    /// phases.
    /// </summary>
    private readonly ICanScheduleTask myTaskScheduler;
    /// <summary>
    /// Ended only by TerminateSchedulerAsync, or when the constructor lifetime ends because it is
    /// nested in it.
    /// </summary>
    private readonly LifetimeDefinition mySchedulerLifetimeDefinition;

    /// <summary>
    /// Stays null if OpenRead returns null, and StartProcessing then skips streaming altogether.
    /// </summary>
    private IReadonlyMemoryMappedStorage myStorage;

    /// <summary>
    /// Owns the storage mapping, the global section and every section and enumerator built from it.
    /// TerminateAsync ends it before StreamingFinished is fired.
    /// </summary>
    private readonly Lifetime myDataAccessLifetime;
    private readonly LifetimeDefinition myDataAccessLifetimeDefinition;
    private readonly LifetimeDefinition myStreamingLifetimeDefinition;
    /// <summary>
    /// Reused by every UpdateSectionEnumerators call, which continues MoveNext from where the
    /// previous call stopped instead of starting over.
    /// </summary>
    private IReadonlySectionsEnumerator mySectionsEnumerator;
    /// <summary>
    /// This field and the next two hold an index section until its paired data section arrives.
    /// They are cleared after pairing, so each data section needs its own index section before it.
    /// </summary>
    private IReadonlyMemoryMappedSection myMethodOffsetsIndexSection;
    private IReadonlyMemoryMappedSection myMethodOffsetsIndexRundownSection;
    private IReadonlyMemoryMappedSection myStackIndexSection;
    /// <summary>
    /// Each enumerator field is replaced when a new section of the same type appears. Later reads
    /// then continue from the new section.
    /// </summary>
    private IStreamingSectionEnumerator<Event> myEventEnumerator;
    private IStreamingSectionEnumerator<ModuleLoad> myModuleEnumerator;
    private IStreamingSectionEnumerator<MethodLoad> myMethodEnumerator;
    private IStreamingSectionEnumerator<MethodOffsets> myMethodOffsetsEnumerator;
    private IStreamingSectionEnumerator<GcStart> myGcStartEnumerator;
    private IStreamingSectionEnumerator<GcEnd> myGcEndEnumerator;
    private IStreamingSectionEnumerator<GcHeapStats> myGcHeapStatsEnumerator;
    private IStreamingSectionEnumerator<AllocationTick> myGcAllocationsEnumerator;
    private IStreamingSectionEnumerator<CallStack> myStackEnumerator;
    private IStreamingSectionEnumerator<Event> myEventRundownEnumerator;
    private IStreamingSectionEnumerator<ModuleLoad> myModuleRundownEnumerator;
    private IStreamingSectionEnumerator<MethodLoad> myMethodRundownEnumerator;
    private IStreamingSectionEnumerator<MethodOffsets> myMethodOffsetsRundownEnumerator;
    /// <summary>
    /// The session header is read from this section, and its nested sections hold all the data.
    /// </summary>
    private IReadonlyMemoryMappedSection myGlobalSection;
    /// <summary>
    /// Set from the header and used only in log messages.
    /// </summary>
    private int myPid;
    private DateTime myHeaderBeginAwaitTimestamp;

    /// <summary>
    /// Signals and both nested lifetimes depend on the given lifetime, so ending it also ends data
    /// access and the scheduler group. Null scheduler or storage throws ArgumentNullException.
    /// </summary>
    public EtwStreamingDataProvider(
      Lifetime lifetime, 
      [NotNull] IPriorityTaskScheduler taskScheduler, 
      [NotNull] IEtwStreamingStorage etwStreamingStorage)
    {
      if (taskScheduler == null) throw new ArgumentNullException(nameof(taskScheduler));

      myEtwStreamingStorage = etwStreamingStorage ?? throw new ArgumentNullException(nameof(etwStreamingStorage));

      StreamingFinished = new SimpleSignal(lifetime, "StreamingFinished");
      RundownFinished = new SimpleSignal(lifetime, "RundownFinished");
      OnSessionHeader = new Signal<SessionHeader>(lifetime, "OnSessionHeader");

      OnModuleLoad = new Signal<ModuleLoad>(lifetime, "OnModuleLoad");
      OnMethodLoad = new Signal<MethodLoad>(lifetime, "OnMethodLoad");
      OnMethodOffsets = new Signal<MethodOffsets>(lifetime, "OnMethodOffsets");

      OnGcStart = new Signal<GcStart>(lifetime, "OnGcStart");
      OnGcEnd = new Signal<GcEnd>(lifetime, "OnGcEnd");

      OnGcHeapStats = new Signal<GcHeapStats>(lifetime, "OnGcHeapStats");
      OnCompoundAllocationTick = new Signal<CompoundAllocationTick>(lifetime, "OnCompoundAllocationTick");

      lifetime.OnTermination(() => ourLogger.Verbose("Lifetime is terminated"));

      // Not nested in the constructor lifetime, so the public Lifetime ends only through
      // TerminateAsync or when streaming handling exits.
      myStreamingLifetimeDefinition = new LifetimeDefinition();
      
      // Nested so that the storage is released when the owner's lifetime ends, even if streaming
      // never terminates on its own.
      myDataAccessLifetimeDefinition = lifetime.CreateNested();
      myDataAccessLifetime = myDataAccessLifetimeDefinition.Lifetime;
      
      mySchedulerLifetimeDefinition = lifetime.CreateNested();
      // The scheduler group is tied to this lifetime, and ending mySchedulerLifetimeDefinition
      // cancels the token the loops check.
      var taskSchedulerLifetime = new AsyncLifetime(mySchedulerLifetimeDefinition.Lifetime, "EtwStreamingDataProvider processing lifetime");
      myTaskScheduler = taskScheduler.CreateGroup(taskSchedulerLifetime);
    }
    
    /// <summary>
    /// Runs the termination on the thread pool, not on the caller's thread. HandleStreamingAsync
    /// calls it from its finally block and does not await it.
    /// </summary>
    private Task TerminateSchedulerAsync()
    {
      return Task.Run(() =>
      {
        ourLogger.Verbose("Terminate scheduler lifetime");
        mySchedulerLifetimeDefinition.Terminate();
      });
    }

    /// <summary>
    /// Matches the scheduler's delegate shape so the fire can be queued with Schedule; the
    /// controller is not used.
    /// </summary>
    private void FireRundownFinished(IExecutionController ec)
    {
      ourLogger.Verbose("Fire RundownFinished signal");
      RundownFinished.Fire();
    }

    private void FireStreamingFinished(IExecutionController ec)
    {
      ourLogger.Verbose("Fire StreamingFinished signal");
      StreamingFinished.Fire();
    }

    /// <summary>
    /// Opens the storage read-only from the shared file handle. The top-level enumerator lives only
    /// inside Lifetime.Using, while the global section and its nested enumerator are bound to the
    /// data-access lifetime and outlive it. The MoveNext result is not checked, so the first
    /// top-level section is assumed to exist.
    /// </summary>
    private void AttachStreaming()
    {
      ourLogger.Verbose("Attaching streaming");

      myStorage = MemoryMappedStorageFactory.OpenRead(myDataAccessLifetime, myEtwStreamingStorage.StorageFileHandle, 0);
      Lifetime.Using(discoverLifetime =>
      {
        var readonlySectionsEnumerator = myStorage.LoadSections(discoverLifetime);
        readonlySectionsEnumerator.MoveNext();
        myGlobalSection = readonlySectionsEnumerator.Current.CreateSection(myDataAccessLifetime);
        mySectionsEnumerator = myGlobalSection.LoadSections(myDataAccessLifetime);
      });
    }

    /// <summary>
    /// Must be called once, after subscribers attach, because signals fired before subscription are
    /// not replayed. HandleStreamingAsync is not awaited, so this returns when that method reaches
    /// its first await.
    /// </summary>
    public void StartProcessing()
    {
      AttachStreaming();

      if (myStorage != null)
      {
        myHeaderBeginAwaitTimestamp = DateTime.Now;
        HandleStreamingAsync();
      }
      else
      {
        // Without storage, StreamingFinished is still fired through TerminateAsync, and the
        // scheduler group is ended afterwards.
        TerminateAsync().ContinueWith(_ => TerminateSchedulerAsync());
      }
    }

    /// <summary>
    /// Fired on the scheduler by TerminateAsync after the data-access lifetime has ended. It is not
    /// fired if handling ends through cancellation or an exception.
    /// </summary>
    public ISimpleSignal StreamingFinished { get; }

    /// <summary>
    /// Fired only when the rundown phase reaches a CompleteRundown event.
    /// </summary>
    public ISimpleSignal RundownFinished { get; }

    public ISignal<SessionHeader> OnSessionHeader { get; }

    /// <summary>
    /// Rundown and runtime records go to the same three signals, so subscribers cannot tell from
    /// the signal which phase a record came from.
    /// </summary>
    public ISignal<ModuleLoad> OnModuleLoad { get; }
    public ISignal<MethodLoad> OnMethodLoad { get; }
    public ISignal<MethodOffsets> OnMethodOffsets { get; }
    public ISignal<GcStart> OnGcStart { get; }
    public ISignal<GcEnd> OnGcEnd { get; }
    public ISignal<GcHeapStats> OnGcHeapStats { get; }
    /// <summary>
    /// Each value pairs one allocation tick with the call stack read right after it.
    /// </summary>
    public ISignal<CompoundAllocationTick> OnCompoundAllocationTick { get; }

    /// <summary>
    /// Drains every section available now. A section of a known type becomes a typed enumerator or
    /// a pending index. Order matters: StackData without an earlier StackIndex throws
    /// ApplicationException, and so does either offsets data section without its index. Example:
    /// StackIndex then StackData builds myStackEnumerator and clears myStackIndexSection. An
    /// unknown type throws ArgumentOutOfRangeException, which escapes the scheduled read and aborts
    /// HandleStreamingAsync.
    /// </summary>
    private void UpdateSectionEnumerators()
    {
      while (mySectionsEnumerator.MoveNext())
      {
        // Created before the switch, so every section, including pending index sections, is bound
        // to the data-access lifetime.
        var section = mySectionsEnumerator.Current.CreateSection(myDataAccessLifetime);
        switch ((SectionType) mySectionsEnumerator.Current.Type)
        {
          case SectionType.ModuleLoad:
            myModuleEnumerator = new ModuleSection(myDataAccessLifetime, section).GetEnumerator();
            break;
          case SectionType.MethodLoad:
            myMethodEnumerator = new MethodSection(myDataAccessLifetime, section).GetEnumerator();
            break;
          case SectionType.MethodOffsetsIndex:
            myMethodOffsetsIndexSection = section;
            break;
          case SectionType.MethodOffsetsData:
            if (myMethodOffsetsIndexSection == null)
              throw new ApplicationException("StackDataSection not found");
            // Pairs the pending index with this data section read as 32-bit integers.
            myMethodOffsetsEnumerator = new MethodOffsetsSection(
              new MethodOffsetsIndexSection(
                myDataAccessLifetime,
                myMethodOffsetsIndexSection),
              new Int32Section(
                myDataAccessLifetime,
                section))
              .GetEnumerator();
            myMethodOffsetsIndexSection = null;
            break;
          case SectionType.ModuleLoadRundown:
            myModuleRundownEnumerator = new ModuleSection(myDataAccessLifetime, section).GetEnumerator();
            break;
          case SectionType.MethodLoadRundown:
            myMethodRundownEnumerator = new MethodSection(myDataAccessLifetime, section).GetEnumerator();
            break;
          case SectionType.MethodOffsetsIndexRundown:
            myMethodOffsetsIndexRundownSection = section;
            break;
          case SectionType.MethodOffsetsDataRundown:
            if (myMethodOffsetsIndexRundownSection == null)
              throw new ApplicationException("StackDataSection not found");
            myMethodOffsetsRundownEnumerator = new MethodOffsetsSection(
              new MethodOffsetsIndexSection(
                myDataAccessLifetime,
                myMethodOffsetsIndexRundownSection),
              new Int32Section(
                myDataAccessLifetime,
                section))
              .GetEnumerator();
            myMethodOffsetsIndexRundownSection = null;
            break;
          case SectionType.StackIndex:
            myStackIndexSection = section;
            break;

          case SectionType.StackData:
            if (myStackIndexSection == null)
              throw new ApplicationException("StackDataSection not found");
            // The pointer-size header picks the entry width. A value of 4 reads 32-bit entries
            // widened to ulong; any other value reads 64-bit entries directly.
            myStackEnumerator = new CallStackSection(
              new Int64Section(myDataAccessLifetime, myStackIndexSection),
              PointerSizeHeader.ReadPointerSizeHeader(section) != 4
                ? (IndexableStreamingSection<ulong>) new UInt64Section(myDataAccessLifetime, section)
                : new UInt64FromUint32Section(myDataAccessLifetime, section))
              .GetEnumerator();

            myStackIndexSection = null;
            break;

          case SectionType.EventIndex:
            myEventEnumerator = new EventSection(myDataAccessLifetime, section).GetEnumerator();
            break;
          case SectionType.EventIndexRundown:
            myEventRundownEnumerator = new EventSection(myDataAccessLifetime, section).GetEnumerator();
            break;
          case SectionType.GcStart:
            myGcStartEnumerator = new GcStartSection(myDataAccessLifetime, section).GetEnumerator();
            break;
          case SectionType.GcEnd:
            myGcEndEnumerator = new GcEndSection(myDataAccessLifetime, section).GetEnumerator();
            break;
          case SectionType.GcHeapStats:
            myGcHeapStatsEnumerator = new GcHeapStatsSection(myDataAccessLifetime, section).GetEnumerator();
            break;
          case SectionType.GcAllocations:
            myGcAllocationsEnumerator = new AllocationTickSection(myDataAccessLifetime, section).GetEnumerator();
            break;

          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    /// <summary>
    /// Keeps the per-type enumerators in step with the event index: each indexed event consumes
    /// exactly one record. Example: a GcStart event arriving before any GcStart section throws
    /// "GcStart section not found". An exhausted enumerator throws the inconsistent-storage error.
    /// eventType is used only in these messages.
    /// </summary>
    private TElement ReadElement<TElement>(IStreamingSectionEnumerator<TElement> enumerator, EventType eventType)
    {
      if (enumerator == null)
      {
        throw new ApplicationException($"{eventType} section not found");
      }

      if (!enumerator.TryGetNext(out var currentElement))
      {
        throw new ApplicationException($"inconsistent storage, no {eventType} element");
      }

      return currentElement;
    }

    /// <summary>
    /// A null header, from timeout or cancellation, skips both phases but still runs
    /// TerminateAsync. A rundown that ends without completing skips the runtime phase.
    /// OperationCanceledException, raised by Task.Delay when the group token is cancelled, is
    /// swallowed. Other exceptions are logged and rethrown into the task, which no caller awaits.
    /// </summary>
    private async Task HandleStreamingAsync()
    {
      SessionHeader header = null;
      try
      {
        ourLogger.Verbose("Start process streaming");
        header = await GetHeaderAsync();
        if (header != null)
        {
          ourLogger.Verbose("Header received, pid: {0} with rundown: {1}", header.ProcessId, header.WithRundown);

          var rundownFinished = false;
          if (header.WithRundown)
          {
            rundownFinished = await ProceedRundownAsync(header);
            ourLogger.Verbose("Proceed rundown finished, pid: {0}", header.ProcessId);
          }
            
          // Equivalent to !header.WithRundown || rundownFinished.
          if (!header.WithRundown || header.WithRundown && rundownFinished)
          {
            await ProceedRuntimeAsync();
            ourLogger.Verbose("Proceed runtime finished, pid: {0}", header.ProcessId);
          }
        }

        // Reached only on the normal path, so StreamingFinished is not fired after cancellation or
        // an error.
        await TerminateAsync();
        ourLogger.Verbose("Termination complete finished, pid: {0}", header?.ProcessId.ToString() ?? "no pid");

      }
      catch (OperationCanceledException)
      {
        ourLogger.Verbose("streaming handling cancelled, pid: {0}", header?.ProcessId.ToString() ?? "no pid");
      }
      catch (Exception e)
      {
        ourLogger.Error(e, "streaming handling aborted, pid: {0}", header?.ProcessId.ToString() ?? "no pid");
        throw;
      }
      finally
      {
        ourLogger.Verbose("streaming handling finished, pid: {0}", header?.ProcessId.ToString() ?? "no pid");
        // Ends the public Lifetime on every exit path, including those where TerminateAsync was
        // not reached.
        myStreamingLifetimeDefinition.Terminate();
        TerminateSchedulerAsync();
      }
    }

    /// <summary>
    /// MoreEvents means a batch hit EventsPerTask, Complete means CompleteRundown was read, and
    /// Finished means StreamingFinished was read during rundown.
    /// </summary>
    private enum ReadRundownStatus
    {
      NoEvents,
      MoreEvents,
      Complete,
      Finished
    }

    private enum ReadRuntimeStatus
    {
      NoEvents,
      MoreEvents,
      Finished
    }

    /// <summary>
    /// MoreEvents loops at once, NoEvents waits one second, and Finished returns. Cancellation seen
    /// at the loop check returns normally; cancellation during the delay throws
    /// OperationCanceledException.
    /// </summary>
    private async Task ProceedRuntimeAsync()
    {
      while (!myTaskScheduler.Lifetime.Token.IsCancellationRequested)
      {
        var readStatus = await myTaskScheduler.Schedule(ec => ReadRuntimeEvents()).ConfigureAwait(false);

        switch (readStatus)
        {
          case ReadRuntimeStatus.NoEvents:
            await Task.Delay(ourRuntimeIdleInterval, myTaskScheduler.Lifetime.Token).ConfigureAwait(false);
            break;
          case ReadRuntimeStatus.Finished:
            return;
        }
      }
    }
    
    /// <summary>
    /// Returns true only after CompleteRundown. Once the loop exits, RundownFinished is fired on
    /// the scheduler before returning. StreamingFinished during rundown or a cancelled token gives
    /// false.
    /// </summary>
    private async Task<bool> ProceedRundownAsync(SessionHeader header)
    {
      ourLogger.Verbose("Processing rundown, pid: {0}", header.ProcessId);

      var complete = false;
      while (!myTaskScheduler.Lifetime.Token.IsCancellationRequested && !complete)
      {
        var readStatus = await myTaskScheduler.Schedule(ec => ReadRundownEvents()).ConfigureAwait(false);

        switch (readStatus)
        {
          case ReadRundownStatus.NoEvents:
            await Task.Delay(ourRundownIdleInterval, myTaskScheduler.Lifetime.Token).ConfigureAwait(false);
            break;

          case ReadRundownStatus.Complete:
            complete = true;
            break;

          case ReadRundownStatus.Finished:
            return false;
        }
      }

      if (complete)
      {
        // Queued on the scheduler so the fire happens after every rundown signal from earlier
        // batches.
        await myTaskScheduler.Schedule(FireRundownFinished).ConfigureAwait(false);
        ourLogger.Verbose("Rundown complete, pid: {0}", header.ProcessId);
      }

      return complete;
    }
    
    /// <summary>
    /// Polls every 100 ms until a header is read or 20 seconds have passed since StartProcessing.
    /// After each miss the elapsed time is checked before waiting. Example: with no header after
    /// 20.05 s, the warning is logged and null is returned.
    /// </summary>
    private async Task<SessionHeader> GetHeaderAsync()
    {
      while (!myTaskScheduler.Lifetime.Token.IsCancellationRequested)
      {
        var sessionHeader = await myTaskScheduler.Schedule(ec => ProcessHeader()).ConfigureAwait(false);
        if (sessionHeader != null)
        {
          return sessionHeader;
        }

        var idleTimeout = DateTime.Now - myHeaderBeginAwaitTimestamp;

        if (DateTime.Now - myHeaderBeginAwaitTimestamp > ourHeaderAwaitTimeout)
        {
          ourLogger.Warn("No header await in {0}", idleTimeout);
          return null;
        }

        await Task.Delay(ourHeaderIdleInterval, myTaskScheduler.Lifetime.Token).ConfigureAwait(false);
      }

      return null;
    }

    /// <summary>
    /// Order: the public Lifetime ends first, then the data-access lifetime releases storage and
    /// sections, and only then is StreamingFinished queued on the still-running scheduler group.
    /// </summary>
    private async Task TerminateAsync()
    {
      myStreamingLifetimeDefinition.Terminate();
      myDataAccessLifetimeDefinition.Terminate();
      await myTaskScheduler.Schedule(FireStreamingFinished).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads up to EventsPerTask rundown events in one scheduled task and stops early on the first
    /// NoEvents, Complete or Finished.
    /// </summary>
    private ReadRundownStatus ReadRundownEvents()
    {
      for (var i = 0; i < EventsPerTask; i++)
      {
        switch (ReadRundown())
        {
          case ReadRundownStatus.NoEvents:
            return ReadRundownStatus.NoEvents;
            
          case ReadRundownStatus.Complete:
            return ReadRundownStatus.Complete;
            
          case ReadRundownStatus.Finished:
            return ReadRundownStatus.Finished;
        }
      }

      return ReadRundownStatus.MoreEvents;
    }
    
    /// <summary>
    /// Same batching as ReadRundownEvents: it stops early on NoEvents or Finished, and returns
    /// MoreEvents after the full batch.
    /// </summary>
    private ReadRuntimeStatus ReadRuntimeEvents()
    {
      for (var i = 0; i < EventsPerTask; i++)
      {
        switch (ReadRuntime())
        {
          case ReadRuntimeStatus.NoEvents:
            return ReadRuntimeStatus.NoEvents;

          case ReadRuntimeStatus.Finished:
            return ReadRuntimeStatus.Finished;
        }
      }

      return ReadRuntimeStatus.MoreEvents;
    }
    
    

    /// <summary>
    /// TryReadHeader yields null until the header is readable, so GetHeaderAsync keeps polling. On
    /// success the pid is stored and OnSessionHeader fires before the header is returned.
    /// </summary>
    private SessionHeader ProcessHeader()
    {
      var sessionHeader = myGlobalSection.TryReadHeader(SessionHeaderReader.Read);
      if (sessionHeader != null)
      {
        myPid = sessionHeader.ProcessId;
        ourLogger.Trace("Header received, pid: {0} with rundown: {1}", sessionHeader.ProcessId, sessionHeader.WithRundown);
        OnSessionHeader.Fire(sessionHeader);
      }

      return sessionHeader;
    }

    /// <summary>
    /// Handles one rundown event per call, after taking up new sections. A missing rundown event
    /// section counts as NoEvents. Module, method and offsets events each fire one signal.
    /// MethodOffsetsDataRundown and InitRundown consume no record. Any runtime-only event type here
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    private ReadRundownStatus ReadRundown()
    {
      UpdateSectionEnumerators();
      if (myEventRundownEnumerator == null)
      {
        ourLogger.Trace("myEventRundownEnumerator == null");
        return ReadRundownStatus.NoEvents;
      }

      if (myEventRundownEnumerator.TryGetNext(out var currentEvent))
      {
        switch (currentEvent.Type)
        {
          case EventType.ModuleLoadRundown:
            OnModuleLoad.Fire(ReadElement(myModuleRundownEnumerator, EventType.ModuleLoad));
            break;

          case EventType.MethodLoadRundown:
            OnMethodLoad.Fire(ReadElement(myMethodRundownEnumerator, EventType.MethodLoad));
            break;

          case EventType.MethodOffsetsIndexRundown:
            OnMethodOffsets.Fire(ReadElement(myMethodOffsetsRundownEnumerator, EventType.MethodOffsetsIndex));
            break;

          case EventType.MethodOffsetsDataRundown:
            break;

          case EventType.InitRundown:
            ourLogger.Verbose("InitRundown event arrived. Start reading rundown. on pid: {0}", myPid);
            break;

          case EventType.CompleteRundown:
            ourLogger.Verbose("CompleteRundown event arrived. Stop processing rundown on pid: {0}", myPid);
            return ReadRundownStatus.Complete;
            
          case EventType.StreamingFinished:
            ourLogger.Verbose("StreamingFinished event arrived. Terminating streaming lifetime. on pid: {0}", myPid);
            return ReadRundownStatus.Finished;

          default:
            throw new ArgumentOutOfRangeException();
        }

        return ReadRundownStatus.MoreEvents;
      }

      ourLogger.Trace("No rundown events arrived on pid: {0}", myPid);

      return ReadRundownStatus.NoEvents;
    }
    
    /// <summary>
    /// Handles one runtime event per call in the same way as ReadRundown. Rundown event types are
    /// not listed, so they hit the default case and throw.
    /// </summary>
    private ReadRuntimeStatus ReadRuntime()
    {
      UpdateSectionEnumerators();

      if (myEventEnumerator == null)
      {
        ourLogger.Trace("myEventEnumerator == null");
        return ReadRuntimeStatus.NoEvents;
      }

      if (myEventEnumerator.TryGetNext(out var currentEvent))
      {
        switch (currentEvent.Type)
        {
          case EventType.ModuleLoad:
            OnModuleLoad.Fire(ReadElement(myModuleEnumerator, EventType.ModuleLoad));
            break;

          case EventType.MethodLoad:
            OnMethodLoad.Fire(ReadElement(myMethodEnumerator, EventType.MethodLoad));
            break;

          case EventType.MethodOffsetsIndex:
            OnMethodOffsets.Fire(ReadElement(myMethodOffsetsEnumerator, EventType.MethodOffsetsIndex));
            break;

          case EventType.GcStart:
            OnGcStart.Fire(ReadElement(myGcStartEnumerator, EventType.GcStart));
            break;

          case EventType.GcEnd:
            OnGcEnd.Fire(ReadElement(myGcEndEnumerator, EventType.GcEnd));
            break;

          case EventType.GcHeapStats:
            OnGcHeapStats.Fire(ReadElement(myGcHeapStatsEnumerator, EventType.GcHeapStats));
            break;

          case EventType.GcAllocations:
            // Reads two records for one event, the allocation tick first and then its call stack.
            // Both enumerators must hold a matching record.
            OnCompoundAllocationTick.Fire(new CompoundAllocationTick(
              ReadElement(myGcAllocationsEnumerator, EventType.GcAllocations),
              ReadElement(myStackEnumerator, EventType.StackIndex)));
            break;

          // These event kinds have no record of their own to consume, so they advance only the
          // event index.
          case EventType.MethodOffsetsData:
          case EventType.StackIndex:
          case EventType.StackData:
            break;

          case EventType.StreamingFinished:
            ourLogger.Verbose("StreamingFinished event arrived. Terminating streaming lifetime. on pid: {0}", myPid);
            return ReadRuntimeStatus.Finished;

          default:
            throw new ArgumentOutOfRangeException();
        }

        return ReadRuntimeStatus.MoreEvents;
      }

      ourLogger.Trace("No events arrived on pid: {0}", myPid);

      return ReadRuntimeStatus.NoEvents;
    }

    /// <summary>
    /// Exposed through IEtwStreamingLifetime, so consumers can bind their work to the span of
    /// streaming.
    /// </summary>
    public Lifetime Lifetime => myStreamingLifetimeDefinition.Lifetime;
  }
}
