/*
 * Describes a nested function for navigation. It pairs a parent method info supplied by the caller
 * with a CallTreeNavigationInfo, whose signature and presenter are returned unchanged.
 */
using System.Collections.Generic;
using JetBrains.Common.SignatureDefinitions;
using JetBrains.Common.Util.Navigation;
using JetBrains.DotTrace.DataStructures.Other;

namespace JetBrains.DotTrace.Ide.Core.Common.Navigation.ToCode
{
  public class TimelineNestedFunctionNavigationInfo : INestedFunctionNavigationInfo
  {
    private readonly IMethodNavigationInfo myParentMethodNavigationInfo;
    private readonly CallTreeNavigationInfo myInfo;

    public TimelineNestedFunctionNavigationInfo(IMethodNavigationInfo parentMethodNavigationInfo, CallTreeNavigationInfo info)
    {
      myParentMethodNavigationInfo = parentMethodNavigationInfo;
      myInfo = info;
    }

    public IMethodNavigationInfo GetParentMethodNavigationInfo()
    {
      return myParentMethodNavigationInfo;
    }

    public SignaturePresenter GetSignaturePresenter()
    {
      // Unlike TimelineMethodNavigationInfo.TryGetMethodSignature, neither this nor GetSignature
      // checks for null, so either may return null.
      return myInfo.SignaturePresenter;
    }

    public string GetSignature()
    {
      return myInfo.Signature;
    }

    /// <summary>
    /// This never succeeds: the out value is always null, so no nested path is offered.
    /// </summary>
    public bool TryGetNestedFunctionsPath(out IEnumerable<INestedFunctionPathItem> nestedFunctionsPath)
    {
      nestedFunctionsPath = null;
      return false;
    }
  }
}
