using System;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;

namespace JetBrains.DotTrace.DataStructures.Snapshot
{
  /// <summary>A component of an opened snapshot's container.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SnapshotComponentAttribute : Attribute
  {
  }

  /// <summary>A component of a snapshot's container while the snapshot is converted (processed) before it opens.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SnapshotConvertorComponentAttribute : Attribute
  {
  }

  /// <summary>A datum of a snapshot, held by its container.</summary>
  public interface IDataContainer<out T>
  {
    T Data { get; }
  }

  /// <summary>A datum of a snapshot that changes, e.g. with the filters.</summary>
  public interface IProviderContainer<T>
  {
    IDataProvider<T> Data { get; }
  }

  /// <summary>A datum of a snapshot that is computed once and cached.</summary>
  public interface ICacheProviderContainer<T>
  {
    IDataProvider<T> Data { get; }
  }

  public sealed class DataContainer<T> : IDataContainer<T>
  {
    public DataContainer(T data)
    {
      Data = data;
    }

    public T Data { get; }
  }

  public sealed class ProviderContainer<T> : IProviderContainer<T>, ICacheProviderContainer<T>
  {
    public ProviderContainer(IDataProvider<T> data)
    {
      Data = data;
    }

    public IDataProvider<T> Data { get; }
  }
}

namespace JetBrains.DotTrace.DataStructures.Filters
{
  public enum PresentationModelType
  {
    String,
    Enum,
  }

  /// <summary>How the filters show threads.</summary>
  public enum FilterPresentationMode
  {
    Names,
    Ids,
  }

  /// <summary>What a filter shows for a value: text, or for a thread its id, name and flags.</summary>
  public sealed class FilterPresentationModel
  {
    public FilterPresentationModel(PresentationModelType presentationType, string text, string tooltip = null, int id = 0, int flags = 0, bool bFlag = false)
    {
      PresentationType = presentationType;
      Text = text;
      Tooltip = tooltip;
      Id = id;
      Flags = flags;
      BFlag = bFlag;
    }

    public PresentationModelType PresentationType { get; }
    public string Text { get; }
    public string Tooltip { get; }
    public int Id { get; }
    public int Flags { get; }
    public bool BFlag { get; }

    public static FilterPresentationModel TextWithTooltip(string text) => new FilterPresentationModel(PresentationModelType.String, text, text);
  }

  public static class FilterPresentationModelEx
  {
    public static FilterPresentationModel ToFilterPresentationModel(this string text) => new FilterPresentationModel(PresentationModelType.String, text);
  }
}

namespace JetBrains.DotTrace.DataStructures.Other
{
  /// <summary>How a thread's name is shown: its first stub and info in bold.</summary>
  public enum ThreadPresentation
  {
    Plain,
    FirstStubAndInfo,
  }

  public readonly struct ThreadId
  {
    public ThreadId(int id)
    {
      Id = id;
    }

    public int Id { get; }

    public override string ToString() => "Thread " + Id;
  }

  /// <summary>A value with its payload (time, count).</summary>
  public readonly struct WithPayload<T>
  {
    public WithPayload(T value, double payload)
    {
      Value = value;
      Payload = payload;
    }

    public T Value { get; }
    public double Payload { get; }
  }
}

namespace JetBrains.DotTrace.DataStructures.Other.Payloads
{
  /// <summary>Turns a payload (time, count) into text.</summary>
  public sealed class RawPayloadPresenter
  {
    public RawPayloadPresenter(Func<double, string> present)
    {
      Present = present;
    }

    public Func<double, string> Present { get; }
  }
}

namespace JetBrains.DotTrace.DataStructures.Processing
{
  public enum AsyncComputationState
  {
    NotStarted,
    Running,
    Finished,
  }

  public enum ProcessingMessageLevel
  {
    None,
    Warning,
    Error,
  }

  /// <summary>A message of a snapshot's processing.</summary>
  public sealed class ProcessingMessage
  {
    public ProcessingMessage(ProcessingMessageLevel level, string message)
    {
      Level = level;
      Message = message;
    }

    public ProcessingMessageLevel Level { get; }
    public string Message { get; }
  }

  /// <summary>The progress of a snapshot's processing: its state and how far it is, in percent.</summary>
  public sealed class ProcessingProgress
  {
    public IDataController<AsyncComputationState> State { get; } = DataProviders.Create(AsyncComputationState.NotStarted);
    public IDataController<double> Value { get; } = DataProviders.Create(0d);
  }

  /// <summary>A snapshot's processing before it opens: progress, messages, and whether it may open despite its warnings.</summary>
  public sealed class ProcessingPipe
  {
    public ProcessingProgress Progress { get; } = new ProcessingProgress();
    public ListEvents<ProcessingMessage> Messages { get; } = new ListEvents<ProcessingMessage>("ProcessingMessages");
    public IDataController<bool> ActivateDespiteWarnings { get; } = DataProviders.Create(false);
    public IDataController<bool> FinishedNoErrors { get; } = DataProviders.Create(false);
    public IDataController<bool> HasWarnings { get; } = DataProviders.Create(false);
  }
}

namespace JetBrains.DotTrace.DataStructures.Extensions
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.DotTrace.DataStructures.Fonts
{
  internal static class NamespaceMarker
  {
  }
}
