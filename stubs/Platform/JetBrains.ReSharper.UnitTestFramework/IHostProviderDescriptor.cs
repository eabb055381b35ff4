// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.IHostProviderDescriptor): how a
// host is shown in the IDE's menus. Plain.
using JetBrains.UI.Icons;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public interface IHostProviderDescriptor
  {
    string ID { get; }
    IHostProvider Provider { get; }
    int Priority { get; }
    IconId Icon { get; }

    /// <summary>The command's text, with {0} for what is run.</summary>
    string Format { get; }

    string ShortText { get; }
  }
}
