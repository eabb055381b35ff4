// Stand-in for the IDE platform's application host (JetBrains.Application.IApplicationHost): the process that hosts the
// IDE. A plain marker.
namespace JetBrains.Application
{
  public interface IApplicationHost
  {
  }
}
