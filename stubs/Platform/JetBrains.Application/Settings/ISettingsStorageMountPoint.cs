// Stand-in for the IDE platform's settings (JetBrains.Application.Settings.ISettingsStorageMountPoint): a storage of
// settings mounted into the store (a file, a layer).
namespace JetBrains.Application.Settings
{
  public interface ISettingsStorageMountPoint
  {
    SettingsStorageMountPointFlags Flags { get; }
  }
}
