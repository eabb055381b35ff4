/*
 * Holds a type's fully qualified name, assembly name info and target framework as given to the
 * constructor, such as by TimelineMethodNavigationInfo. It returns them through getters that
 * follow the Try pattern.
 */
using JetBrains.Common.Util.Navigation;
using JetBrains.Metadata.Utils;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.DotTrace.Ide.Core.Common.Navigation.ToCode
{
  public class TimelineTypeNavigationInfo : ITypeNavigationInfo
  {
    private readonly string myFullyQualifiedTypeName;
    private readonly AssemblyNameInfo myAssemblyNameInfo;
    private readonly TargetFrameworkId myPlatformId;

    public TimelineTypeNavigationInfo(string fullyQualifiedTypeName, AssemblyNameInfo assemblyNameInfo, TargetFrameworkId platformId)
    {
      // None of the arguments is null-checked. A null assembly info or platform is accepted here
      // and only shows up later as a failed Try call.
      myFullyQualifiedTypeName = fullyQualifiedTypeName;
      myAssemblyNameInfo = assemblyNameInfo;
      myPlatformId = platformId;
    }

    public string GetFullyQualifiedTypeName()
    {
      return myFullyQualifiedTypeName;
    }

    public bool TryGetAssemblyNameInfo(out AssemblyNameInfo assemblyNameInfo)
    {
      assemblyNameInfo = myAssemblyNameInfo;
      return myAssemblyNameInfo != null;
    }

    public bool TryGetAssemblyName(out string assemblyName)
    {
      // This always fails, so the assembly is exposed only through TryGetAssemblyNameInfo.
      assemblyName = null;
      return false;
    }

    public bool TryGetPlatformID(out TargetFrameworkId platformId)
    {
      platformId = myPlatformId;
      return platformId != null;
    }
  }
}
