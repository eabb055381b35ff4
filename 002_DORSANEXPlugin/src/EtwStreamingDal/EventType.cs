namespace DORSANEX.Plugin.EtwStreamingDal
{
  // ReSharper disable InconsistentNaming
  /// <summary>
  /// Defines the types of DORSANEX events
  /// </summary>
  public enum EventType
  {
    /// <summary>
    /// Values are wire codes from the collector and must not be renumbered; 7 is not used here.
    /// </summary>
    StreamingFinished = 0,
    ModuleLoad = 1,
    MethodLoad = 2,
    MethodOffsetsIndex = 3,
    MethodOffsetsData = 4,
    StackIndex = 5,
    StackData = 6,
    GcStart = 8,
    GcEnd = 9,
    GcHeapStats = 10,
    GcAllocations = 11,
    // ReSharper restore InconsistentNaming
    
    // Rundown events
    InitRundown = 21,
    CompleteRundown = 22,

    ModuleLoadRundown = 17,
    MethodLoadRundown = 18,

    MethodOffsetsIndexRundown = 19,
    MethodOffsetsDataRundown  = 20,
    
    ProcessStart = 33,
    ProcessStop = 34
  }
}
