// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.UnitTestHost): the registry of
// the shell's host providers. Plain: it holds the providers registered with it.
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public class UnitTestHost
  {
    private readonly List<IHostProviderDescriptor> myDescriptors = new List<IHostProviderDescriptor>();

    public static UnitTestHost Instance { get; } = new UnitTestHost();

    public void Register(IHostProviderDescriptor descriptor)
    {
      lock (myDescriptors) myDescriptors.Add(descriptor);
    }

    public IEnumerable<IHostProviderDescriptor> GetProviderDescriptors()
    {
      lock (myDescriptors) return myDescriptors.ToArray();
    }

    /// <summary>Null when no host of the id is registered.</summary>
    public IHostProviderDescriptor GetProviderDescriptor(string id) => GetProviderDescriptors().FirstOrDefault(d => d.ID == id);

    /// <summary>Null when no host of the id is registered.</summary>
    public IHostProvider GetProvider(string id) => GetProviderDescriptor(id)?.Provider;
  }
}
