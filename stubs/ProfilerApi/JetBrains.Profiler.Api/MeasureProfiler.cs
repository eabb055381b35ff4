// Stand-in for the profiler's API (JetBrains.Profiler.Api.MeasureProfiler), whose calls reach the native profiler
// core when one is attached. No core is attached here: each call is only written, one line per call, to the file
// that the environment variable PROFILER_API_STANDIN_LOG names (nothing when it is unset). Plain.
using System;
using System.IO;

namespace JetBrains.Profiler.Api
{
  public static class MeasureProfiler
  {
    public const string LogVariable = "PROFILER_API_STANDIN_LOG";

    private static readonly object ourLock = new object();

    public static void StartCollectingData() => Write(nameof(StartCollectingData));

    public static void StartCollectingData(string groupName) => Write(nameof(StartCollectingData) + " " + groupName);

    public static void StopCollectingData() => Write(nameof(StopCollectingData));

    public static void SaveData() => Write(nameof(SaveData));

    private static void Write(string call)
    {
      var path = Environment.GetEnvironmentVariable(LogVariable);
      if (string.IsNullOrEmpty(path)) return;
      lock (ourLock)
        File.AppendAllText(path, call + Environment.NewLine);
    }
  }
}
