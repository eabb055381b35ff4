/*
 * macOS reuses the Linux root unchanged and inherits its single Profile action branch.
 */
namespace JetBrains.Profiler.Configurations.MacOs {
  class Root : Linux.Root {
  }
}
