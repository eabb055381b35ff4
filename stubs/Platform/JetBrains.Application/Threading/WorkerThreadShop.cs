// Stand-in for the IDE platform's worker threads (JetBrains.Application.Threading.WorkerThreadShop). A plain component.
namespace JetBrains.Application.Threading
{
  public class WorkerThreadShop
  {
  }
}
