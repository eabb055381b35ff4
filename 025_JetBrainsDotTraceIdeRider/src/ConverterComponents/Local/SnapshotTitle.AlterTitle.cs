using System;

namespace JetBrains.DotTrace.Ide.Rider.ConverterComponents.Local
{
  public partial class SnapshotTitle
  {
    /// <summary>A snapshot being converted keeps the name its tab was opened with, for as long as the conversion lives.</summary>
    public void AlterTitle(string title, Action<string> setTitle)
    {
      if (myLifetime.IsAlive)
        setTitle(title);
    }
  }
}
