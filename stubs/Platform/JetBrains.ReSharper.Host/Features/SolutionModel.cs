// Stand-in for the IDE back end's protocol host (JetBrains.ReSharper.Host.Features.SolutionModel): the front end's
// model of the open solution. Plain: it holds one solution.
using JetBrains.Rider.Model;

namespace JetBrains.ReSharper.Host.Features
{
  public class SolutionModel
  {
    private readonly Solution mySolution = new Solution();

    public Solution GetCurrentSolution() => mySolution;
  }
}
