// Stand-in for the maker's storage library (JetBrains.Util.Storage.StructuredStorage): here a storage is the
// plain text of a catalogue file, one entry a line.
using System;
using System.Collections.Generic;
using System.IO;

namespace JetBrains.Util.Storage.StructuredStorage
{
  public static class StructuredStorages
  {
    /// <summary>Reads the stream as a storage and hands it to the action.</summary>
    public static void OpenStream(Stream stream, Action<IStructuredStorage> action)
    {
      var lines = new List<string>();
      using (var reader = new StreamReader(stream))
        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
          if (line.Trim().Length > 0)
            lines.Add(line);
      action(new TextStructuredStorage(lines));
    }

    private sealed class TextStructuredStorage : IStructuredStorage
    {
      public TextStructuredStorage(IList<string> lines)
      {
        Lines = lines;
      }

      public IList<string> Lines { get; }
    }
  }

  public interface IStructuredStorage
  {
    /// <summary>The storage's non-empty lines, in order.</summary>
    IList<string> Lines { get; }
  }
}
