/*
 * Converts debugger path strings to FileSystemPath with TryParse, and exposes a shared static
 * instance.
 */
using JetBrains.Util;

namespace Mono.Debugging.Client {
    public class FileSystemPathConverter : IDebugPathConverter {
        public FileSystemPath Convert(string path) {
            return FileSystemPath.TryParse(path);
        }
        public static FileSystemPathConverter Instance = new FileSystemPathConverter();
    }
}
