// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi extensions of declared elements): assembly, platform, names, the predefined types of a module.
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.ReSharper.Psi
{
  public static class DeclaredElementEx
  {
    public static string GetAssemblyName(this ITypeElement typeElement) => typeElement.Module?.Name;

    public static TargetFrameworkId GetPlatformId(this ITypeElement typeElement) => typeElement.Module?.TargetFrameworkId;

    public static string GetFullClrName(this ITypeElement typeElement) => typeElement.GetClrName().FullName;

    /// <summary>The interface of an explicit implementation, or null.</summary>
    public static IType GetExplicitlyImplementedInterface(this ITypeMember member) => (member as PsiMethod)?.ExplicitlyImplementedInterface;

    public static PredefinedType GetPredefinedType(this IPsiModule module) => new PredefinedType();
  }
}
