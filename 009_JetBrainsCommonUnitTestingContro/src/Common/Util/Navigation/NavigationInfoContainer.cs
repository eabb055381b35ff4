using System.Collections.Generic;
using System.Linq;
using JetBrains.Common.Util.Metadata.Navigation;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;

namespace JetBrains.Common.Util.Navigation
{
  /// <summary>
  /// What a navigation to code looks for: a member of a type, by name and number of parameters.
  /// </summary>
  public class NavigationInfoContainer
  {
    public NavigationInfoContainer(string typeClrName, string memberName, int parameterCount)
    {
      TypeClrName = typeClrName;
      MemberName = memberName;
      ParameterCount = parameterCount;
    }

    public string TypeClrName { get; }
    public string MemberName { get; }
    public int ParameterCount { get; }

    public override string ToString() => $"{TypeClrName}.{MemberName}/{ParameterCount}";
  }

  public static class NavigationInfoContainerBuilder
  {
    public static NavigationInfoContainer Build(MethodNavigationInfo methodNavigationInfo) =>
      new NavigationInfoContainer(methodNavigationInfo.TypeClrName, methodNavigationInfo.MethodName, methodNavigationInfo.ParameterTypes.Count);
  }

  public static class PsiNavigationHelper
  {
    /// <summary>
    /// The methods of the solution's code model that the navigation info names; none when its type is
    /// not there.
    /// </summary>
    public static IEnumerable<IDeclaredElement> GetDeclaredElementsByNavigationInfo(ISolution solution, NavigationInfoContainer navigationInfo)
    {
      var typeElement = solution.GetPsiServices().Symbols.GetTypeElementByCLRName(navigationInfo.TypeClrName);
      if (typeElement == null)
        return Enumerable.Empty<IDeclaredElement>();

      return typeElement.GetMembers()
        .OfType<IMethod>()
        .Where(method => method.ShortName == navigationInfo.MemberName && method.Parameters.Count == navigationInfo.ParameterCount)
        .Cast<IDeclaredElement>()
        .ToList();
    }
  }
}
