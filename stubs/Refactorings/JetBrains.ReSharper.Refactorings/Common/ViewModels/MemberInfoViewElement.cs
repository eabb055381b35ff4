// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Common.ViewModels.MemberInfoViewElement):
// a member in the lists of an extract-class page; whether its dependencies are shown. Plain: it keeps what it is given.
using JetBrains.DataFlow;

namespace JetBrains.ReSharper.Refactorings.Common.ViewModels
{
  public class MemberInfoViewElement
  {
    public MemberInfoViewElement(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public IProperty<bool> ShowDependencies { get; } = new Property<bool>("ShowDependencies", false);
  }
}
