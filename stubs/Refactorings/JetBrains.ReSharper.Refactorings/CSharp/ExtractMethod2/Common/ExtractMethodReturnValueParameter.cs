// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common.ExtractMethodReturnValueParameter): the value an
// extracted method returns: the roots of its suggested names. Plain: it keeps what it is given.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common
{
  public class ExtractMethodReturnValueParameter
  {
    public ExtractMethodReturnValueParameter(IList<string> roots)
    {
      Roots = roots;
    }

    public IList<string> Roots { get; }
  }
}
