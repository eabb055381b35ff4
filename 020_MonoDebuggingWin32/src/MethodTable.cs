/*
 * Holds one module's extension methods keyed by method name; a single name can map to several
 * overloads.
 */
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;

namespace Mono.Debugging.Win32
{
  public class MethodTable
  {
    public MethodTable()
    {
      ExtensionMethods = new OneToListMap<string, IMetadataMethod>();
    }

    public OneToListMap<string, IMetadataMethod> ExtensionMethods { get; internal set; }
  }
}
