// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.ChangeSignature.Impl.DefaultParameterViewModel): the automation of the page that
// asks what a changed signature passes for a new parameter. Plain: it keeps what it is given.
using JetBrains.Application.Threading;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.ChangeSignature.Impl
{
  public class DefaultParameterViewModel : AAutomation
  {
    public DefaultParameterViewModel(DefaultParameterValueModel model, IShellLocks instanceLocks, Lifetime lifetime, ChangeSignatureModel changeModel)
    {
      Model = model;
      InstanceLocks = instanceLocks;
      Lifetime = lifetime;
      ChangeModel = changeModel;
    }

    public DefaultParameterValueModel Model { get; }
    public IShellLocks InstanceLocks { get; }
    public Lifetime Lifetime { get; }
    public ChangeSignatureModel ChangeModel { get; }
  }
}
