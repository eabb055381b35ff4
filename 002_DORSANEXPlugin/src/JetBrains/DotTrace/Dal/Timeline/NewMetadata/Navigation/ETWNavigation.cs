using JetBrains.Common.Util.Metadata.Navigation;
using JetBrains.DotTrace.Dal.Timeline.NewMetadata.Parser.Symbols;

namespace JetBrains.DotTrace.Dal.Timeline.NewMetadata.Navigation
{
  public static class ETWNavigation
  {
    /// <summary>
    /// Where the method the runtime's events name is in code. The type loses its generic arguments,
    /// "N.List`1[System.Int32]" becoming the CLR name "N.List`1".
    /// </summary>
    public static MethodNavigationInfo BuildCallTreeNavigationInfoFromETW(string methodName, string namespaceAndType, EtwSignature signature)
    {
      var genericArguments = namespaceAndType.IndexOf('[');
      var typeClrName = genericArguments < 0 ? namespaceAndType : namespaceAndType.Substring(0, genericArguments);
      return new MethodNavigationInfo(typeClrName, methodName, signature.GetParameterTypes());
    }
  }
}
