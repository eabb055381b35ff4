// Stand-in for the IDE platform's document settings (JetBrains.DocumentModel.DocumentSettings): whether files a
// refactoring changes are opened in the editor. Plain: kept in the settings store given.
using JetBrains.Application.Settings;

namespace JetBrains.DocumentModel
{
  public class DocumentSettings
  {
    public bool GetOpenDocumentAfterModification(IContextBoundSettingsStore store) =>
      store.GetValue((DocumentSettingsKey key) => key.OpenDocumentAfterModification);

    public void SetOpenDocumentAfterModification(IContextBoundSettingsStore store, bool value) =>
      store.SetValue((DocumentSettingsKey key) => key.OpenDocumentAfterModification, value);

    [SettingsKey(typeof(EnvironmentSettings), "Document settings")]
    public class DocumentSettingsKey
    {
      [SettingsEntry(false, "Open files with changes for editing")]
      public bool OpenDocumentAfterModification;
    }
  }
}
