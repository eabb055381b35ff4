// Stand-in for the IDE platform's window management (JetBrains.Application.UI.WindowManagement.WindowFrame): where a
// control is hosted: its threading and its lifetime. Plain: a dummy frame lives for ever.
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.WindowManagement
{
  public class WindowFrame
  {
    public WindowFrame(IThreading threading)
    {
      Threading = threading;
    }

    public static WindowFrame CreateDummyFrame(IThreading threading) => new WindowFrame(threading);

    public IThreading Threading { get; }
    public Lifetime Lifetime => Lifetime.Eternal;
  }
}
