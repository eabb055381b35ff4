using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Utils
{
  public partial class RoslynWarmer
  {
  }
}
