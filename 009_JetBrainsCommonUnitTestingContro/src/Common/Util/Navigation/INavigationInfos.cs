using System.Collections.Generic;
using JetBrains.Common.SignatureDefinitions;
using JetBrains.Metadata.Utils;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.Common.Util.Navigation
{
  /// <summary>
  /// A type to navigate to; the Try methods return false for what the source does not know.
  /// </summary>
  public interface ITypeNavigationInfo
  {
    string GetFullyQualifiedTypeName();
    bool TryGetAssemblyNameInfo(out AssemblyNameInfo assemblyNameInfo);
    bool TryGetAssemblyName(out string assemblyName);
    bool TryGetPlatformID(out TargetFrameworkId platformId);
  }

  /// <summary>
  /// A member of a type to navigate to.
  /// </summary>
  public interface ITypeMemberNavigationInfo
  {
    ITypeNavigationInfo GetDeclaringTypeNavigationInfo();
    string GetShortTypeMemberName();
  }

  /// <summary>
  /// A method to navigate to; its signature picks the overload.
  /// </summary>
  public interface IMethodNavigationInfo : ITypeMemberNavigationInfo
  {
    bool TryGetMethodSignature(out string signature, out SignaturePresenter signaturePresenter);
    bool TryGetExplicitlyImplementedInterfaceSignature(out string signature, out SignaturePresenter signaturePresenter);
  }

  /// <summary>
  /// A function nested in a method (a lambda or local function) to navigate to.
  /// </summary>
  public interface INestedFunctionNavigationInfo
  {
    IMethodNavigationInfo GetParentMethodNavigationInfo();
    SignaturePresenter GetSignaturePresenter();
    string GetSignature();
    bool TryGetNestedFunctionsPath(out IEnumerable<INestedFunctionPathItem> nestedFunctionsPath);
  }

  /// <summary>
  /// One step of the path from a method down to a function nested in it.
  /// </summary>
  public interface INestedFunctionPathItem
  {
  }
}
