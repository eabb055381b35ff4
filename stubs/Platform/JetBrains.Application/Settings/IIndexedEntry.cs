// Stand-in for the IDE platform's settings schema (JetBrains.Application.Settings.IIndexedEntry): the type of an
// indexed entry's field; its values are read and written through the settings store. Plain marker.
namespace JetBrains.Application.Settings
{
  public interface IIndexedEntry<TIndex, TValue>
  {
  }
}
