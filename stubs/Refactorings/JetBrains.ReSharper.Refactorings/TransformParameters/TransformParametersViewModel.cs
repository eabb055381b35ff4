// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.TransformParameters.TransformParametersViewModel): the automation of the
// transform-parameters page. Plain: it keeps what it is given.
namespace JetBrains.ReSharper.Refactorings.TransformParameters
{
  public class TransformParametersViewModel
  {
  }
}
