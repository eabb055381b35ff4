/*
 * Process information that adds a runtime string to the id and name passed to ProcessInfo.
 */
using Mono.Debugging.Client;

namespace Mono.Debugging.Backend
{
    public class ClrProcessInfo : ProcessInfo
    {
        public string Runtime { get; }

        public ClrProcessInfo(long id, string name, string runtime) : base(id, name)
        {
            Runtime = runtime;
        }
    }
}
