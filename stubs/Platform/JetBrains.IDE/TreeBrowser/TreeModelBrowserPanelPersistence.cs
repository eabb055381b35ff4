// Stand-in for the IDE's tree browsers (JetBrains.IDE.TreeBrowser.TreeModelBrowserPanelPersistence): a tree browser
// panel's preview layout, saved per descriptor. Plain: kept in memory for the panel's descriptor name.
using System.Collections.Generic;
using System.Windows.Forms;
using JetBrains.Application.Settings;
using JetBrains.ProjectModel;

namespace JetBrains.IDE.TreeBrowser
{
  public class TreeModelBrowserPanelPersistence
  {
    /// <summary>
    /// One table shared by every instance and keyed by name, so panels with the same name share a
    /// layout; the settings store and solution go unused and nothing outlives the process, unlike
    /// the IDE class, which saves to settings.
    /// </summary>
    private static readonly Dictionary<string, object> ourValues = new Dictionary<string, object>();
    private readonly string myName;

    public TreeModelBrowserPanelPersistence(string name, SettingsStore settingsStore, ISolution solution)
    {
      myName = name;
    }

    public void SavePreviewOrientation(Orientation orientation) => Save("Orientation", orientation);
    public Orientation LoadPreviewOrientation(Orientation defaultValue) => Load("Orientation", defaultValue);
    public void SavePreviewVisible(bool visible) => Save("Visible", visible);
    public bool LoadPreviewVisible(bool defaultValue) => Load("Visible", defaultValue);
    public void SavePreviewSplitterPosition(Orientation orientation, int position) => Save("Splitter." + orientation, position);
    public int LoadPreviewSplitterPosition(Orientation orientation, int defaultValue) => Load("Splitter." + orientation, defaultValue);

    private void Save(string key, object value)
    {
      lock (ourValues) ourValues[myName + "." + key] = value;
    }

    private T Load<T>(string key, T defaultValue)
    {
      lock (ourValues) return ourValues.TryGetValue(myName + "." + key, out var value) ? (T) value : defaultValue;
    }
  }
}
