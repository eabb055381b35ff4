// Stand-in for the IDE's menus (BulbMenuComponent): shows menus of items at the caret. Plain: holds nothing.
namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.FileTemplates
{
  public class BulbMenuComponent
  {
  }
}
