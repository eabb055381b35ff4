// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.ContentModelLocks): the locks of the
// content model. Plain: nobody here asks for the write lock.
namespace JetBrains.Application.Threading
{
  public class ContentModelLocks
  {
    public bool IsWriteLockRequested => false;
  }
}
