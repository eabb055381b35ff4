/*
 * Wraps a CallTreeNavigationInfo so that a timeline call-tree entry can be used as a method to
 * navigate to. The constructor builds the declaring type's TimelineTypeNavigationInfo once, from
 * the info's type name, assembly info and platform. Every later query reads the stored info.
 */
using JetBrains.Common.SignatureDefinitions;
using JetBrains.Common.Util.Navigation;
using JetBrains.DotTrace.DataStructures.Other;

namespace JetBrains.DotTrace.Ide.Core.Common.Navigation.ToCode
{
  public class TimelineMethodNavigationInfo : IMethodNavigationInfo, ITypeMemberNavigationInfo
  {
    private readonly ITypeNavigationInfo myDeclaringType;
    private readonly CallTreeNavigationInfo myInfo;

    public TimelineMethodNavigationInfo(CallTreeNavigationInfo info)
    {
      myDeclaringType = new TimelineTypeNavigationInfo(info.NavigationTypeFQN, info.AssemblyNameInfo, info.PlatformID);
      myInfo = info;
    }

    public ITypeNavigationInfo GetDeclaringTypeNavigationInfo()
    {
      return myDeclaringType;
    }

    public string GetShortTypeMemberName()
    {
      // The first non-null name wins: the lambda's enclosing method, then an explicitly
      // implemented member name, then the plain member name.
      return myInfo.LambdaEnclosingMethod ?? myInfo.ExplicitlyImplementedMemberName ?? myInfo.TypeMemberName;
    }

    public bool TryGetMethodSignature(out string signature, out SignaturePresenter signaturePresenter)
    {
      signaturePresenter = myInfo.SignaturePresenter;
      signature = myInfo.Signature;
      // This fails for lambdas even when a signature and presenter exist, because
      // GetShortTypeMemberName then names the enclosing method and not the lambda.
      return signature != null && signaturePresenter != null && myInfo.LambdaEnclosingMethod == null;
    }

    public bool TryGetExplicitlyImplementedInterfaceSignature(out string signature, out SignaturePresenter signaturePresenter)
    {
      signature = myInfo.ExplicitlyImplementedInterfaceSignature;
      // A Full presenter is always reported, so success depends only on the interface signature
      // being non-null.
      signaturePresenter = SignaturePresenter.Full;

      return signature != null;
    }
  }
}
