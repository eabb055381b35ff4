// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.IThreading): the shell's task host, which
// ShellLocks also is.
using JetBrains.Application.Threading.Tasks;

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    ITaskHost Tasks { get; }
  }
}
