// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Rename.RenameInitialControlViewModel):
// the model of a rename's first page: the element, its page model, the name roots and naming policy to suggest names
// with, the checks of a new name (it differs from the old one; it is a name at all), a signal when the page is shown
// and an event when it is committed. Plain: the old name is the page's name when the model is made; a name is an
// identifier (NamingUtil).
using System;
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Naming.Impl;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.Rename
{
  public class RenameInitialControlViewModel
  {
    private readonly string myOldName;

    public RenameInitialControlViewModel(RenameWorkflow workflow, Lifetime lifetime, RenameInitialPage rdModel, IDeclaredElement element,
      IList<string> roots, NamingPolicy policy)
    {
      Workflow = workflow;
      Lifetime = lifetime;
      RdModel = rdModel;
      Element = element;
      Roots = roots;
      Policy = policy;
      myOldName = rdModel.NewName.Value;
    }

    public RenameWorkflow Workflow { get; }
    public Lifetime Lifetime { get; }
    public RenameInitialPage RdModel { get; }
    public IDeclaredElement Element { get; }
    public IList<string> Roots { get; }
    public NamingPolicy Policy { get; }
    public SimpleSignal InitializedSignal { get; } = new SimpleSignal("RenameInitialControlViewModel.Initialized");

    /// <summary>Raised when the page is committed, before its model is read.</summary>
    public event Action OnCommit;

    public Func<string, bool> NameChanged => name => name != myOldName;

    public Func<string, bool> NameChangedInternalNamingCheck => NamingUtil.IsIdentifier;

    public void Commit() => OnCommit?.Invoke();
  }
}
