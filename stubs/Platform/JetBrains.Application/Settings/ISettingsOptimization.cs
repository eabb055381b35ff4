// Stand-in for the IDE platform's settings (JetBrains.Application.Settings.ISettingsOptimization): lets a reader of
// many settings skip work. Plain marker.
namespace JetBrains.Application.Settings
{
  public interface ISettingsOptimization
  {
  }
}
