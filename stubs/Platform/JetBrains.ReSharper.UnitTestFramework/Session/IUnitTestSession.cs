// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.Session.IUnitTestSession): a
// session of the user's, with its elements and the launch running now (null between launches).
using System.Collections.ObjectModel;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.UnitTestFramework.Launch;

namespace JetBrains.ReSharper.UnitTestFramework.Session
{
  public interface IUnitTestSession
  {
    string Id { get; }
    IProperty<string> Name { get; }
    Lifetime Lifetime { get; }
    ObservableCollection<IUnitTestElement> Elements { get; }
    IProperty<IUnitTestLaunch> Launch { get; }
  }
}
