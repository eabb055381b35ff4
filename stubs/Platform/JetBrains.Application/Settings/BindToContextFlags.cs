// Stand-in for the IDE platform's settings contexts (JetBrains.Application.Settings.BindToContextFlags). Plain.
namespace JetBrains.Application.Settings
{
  public enum BindToContextFlags
  {
    Normal
  }
}
