// Stand-in for the IDE's unit-test framework (a session). Plain: it holds the elements and launches the host gives it
// and lives until it is closed.
using System.Collections.ObjectModel;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.UnitTestFramework.Launch;

namespace JetBrains.ReSharper.UnitTestFramework.Session
{
  public class UnitTestSession : IUnitTestSession
  {
    private readonly LifetimeDefinition myLifetimeDefinition;

    public UnitTestSession(Lifetime lifetime, string id, string name)
    {
      myLifetimeDefinition = new LifetimeDefinition(lifetime) {Id = "Session " + id};
      Id = id;
      Name = new Property<string>(Lifetime, "UnitTestSession.Name", name);
      Launch = new Property<IUnitTestLaunch>(Lifetime, "UnitTestSession.Launch", null);
    }

    public string Id { get; }
    public IProperty<string> Name { get; }
    public Lifetime Lifetime => myLifetimeDefinition.Lifetime;
    public ObservableCollection<IUnitTestElement> Elements { get; } = new ObservableCollection<IUnitTestElement>();
    public IProperty<IUnitTestLaunch> Launch { get; }

    public void Close() => myLifetimeDefinition.Terminate();

    public override string ToString() => Name.Value;
  }
}
