using JetBrains.Common.SignatureDefinitions;
using JetBrains.Metadata.Utils;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.DotTrace.DataStructures.Other
{
  /// <summary>
  /// Where the function of a call-tree entry is in code, as the snapshot records it.
  /// </summary>
  public class CallTreeNavigationInfo
  {
    public string NavigationTypeFQN { get; set; }
    public AssemblyNameInfo AssemblyNameInfo { get; set; }
    public TargetFrameworkId PlatformID { get; set; }
    public string TypeMemberName { get; set; }
    public string Signature { get; set; }
    public SignaturePresenter SignaturePresenter { get; set; }

    /// <summary>
    /// For a lambda, the method it is written in; null otherwise.
    /// </summary>
    public string LambdaEnclosingMethod { get; set; }

    /// <summary>
    /// For an explicit interface implementation, the member's name and the interface member's signature.
    /// </summary>
    public string ExplicitlyImplementedMemberName { get; set; }
    public string ExplicitlyImplementedInterfaceSignature { get; set; }
  }
}
