// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.ExtractMethod.ExtractMethodParameters):
// the parameters of an extracted method, in order; a parameter can move up and down. Plain: a list.
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.ReSharper.Refactorings.ExtractMethod
{
  public class ExtractMethodParameters
  {
    private readonly List<ExtractMethodParameter> myParameters;

    public ExtractMethodParameters(IEnumerable<ExtractMethodParameter> parameters)
    {
      myParameters = parameters.ToList();
    }

    public IList<ExtractMethodParameter> OrderedContent => myParameters.AsReadOnly();

    public void MoveUp(ExtractMethodParameter parameter) => Move(parameter, -1);

    public void MoveDown(ExtractMethodParameter parameter) => Move(parameter, 1);

    private void Move(ExtractMethodParameter parameter, int by)
    {
      var index = myParameters.IndexOf(parameter);
      var to = index + by;
      if (index < 0 || to < 0 || to >= myParameters.Count) return;
      myParameters[index] = myParameters[to];
      myParameters[to] = parameter;
    }
  }
}
