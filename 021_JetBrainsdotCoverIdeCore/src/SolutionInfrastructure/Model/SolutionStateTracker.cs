/*
 * A shell-wide signal reports each opened solution. The solution component is constructed among
 * the components of an opening solution, and its constructor fires the signal with that solution,
 * so subscribers hear of every solution that opens while the shell's lifetime lives.
 */
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.dotCover.Ide.Core.SolutionInfrastructure.Model.Interface;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;

namespace JetBrains.dotCover.Ide.Core.SolutionInfrastructure.Model
{
  [ShellComponent]
  public class SolutionStateTracker : ISolutionStateTracker
  {
    public SolutionStateTracker(Lifetime lifetime)
    {
      AfterSolutionOpened = new Signal<ISolution>(lifetime, "SolutionStateTracker.AfterSolutionOpened");
    }

    public ISignal<ISolution> AfterSolutionOpened { get; }
  }

  /// <summary>
  /// Made with the components of an opening solution; it reports the solution open.
  /// </summary>
  [SolutionComponent]
  public class SolutionOpenedNotifier
  {
    public SolutionOpenedNotifier(ISolution solution, SolutionStateTracker solutionStateTracker)
    {
      solutionStateTracker.AfterSolutionOpened.Fire(solution);
    }
  }
}
