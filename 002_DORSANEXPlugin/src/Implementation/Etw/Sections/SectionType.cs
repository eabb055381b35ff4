namespace DORSANEX.Plugin.Implementation.Etw.Sections
{
  /// <summary>
  /// Types of sections in Etw dataset
  /// </summary>
  public enum SectionType
  {
    /// <summary>
    /// Section codes mostly mirror EventType, but the index sections (7, 23, 39) differ; don't
    /// convert one enum to the other by number alone.
    /// </summary>
    EventIndex = 7,
    ModuleLoad = 1,

    /// <summary>
    /// Method load section
    /// </summary>
    MethodLoad = 2,

    /// <summary>
    /// Method offsets (jitting data) index section
    /// </summary>
    MethodOffsetsIndex = 3,

    /// <summary>
    /// Method offsets (jitting data)
    /// </summary>
    MethodOffsetsData = 4,

    /// <summary>
    /// Callstacks
    /// </summary>
    StackIndex = 5,

    /// <summary>
    /// Callstacks data
    /// </summary>
    StackData = 6,

    /// <summary>
    /// GC Start
    /// </summary>
    GcStart = 8,

    /// <summary>
    /// GC End.
    /// </summary>
    /// <remarks>
    /// .	Paired with <see cref="GcStart"/>
    ///   As .NET GC can run for several times simultaneously, end of GC doesn't necessarily
    ///   follows immediately after the start of GC.
    ///   Instead, pairs are to be searched by <see cref="GcStart.GcId"/>.
    /// </remarks>
    GcEnd = 9,

    /// <summary>
    /// Heap stats which is logged at the start and end of GC
    /// </summary>
    GcHeapStats = 10,

    /// <summary>
    /// Heap allocations which are reported by CLR with a specified budget
    /// </summary>
    GcAllocations = 11,

    /// <summary>
    /// Init rundown marker
    /// </summary>
    EventIndexRundown = 23,

    /// <summary>
    /// Module load rundown section
    /// </summary>
    ModuleLoadRundown = 17,

    /// <summary>
    /// Method load rundown
    /// </summary>
    MethodLoadRundown = 18,

    /// <summary>
    /// Rundown for method offsets index
    /// </summary>
    MethodOffsetsIndexRundown = 19,

    /// <summary>
    /// Rundown for method offsets (jitting data)
    /// </summary>
    MethodOffsetsDataRundown = 20,
    
    /// <summary>
    /// Process start event
    /// </summary>
    ProcessStart = 33, 
    
    /// <summary>
    /// Process stop event
    /// </summary>
    ProcessStop = 34,
    
    /// <summary>
    /// Process event
    /// </summary>
    EventIndexProcess = 39,
  }
}
