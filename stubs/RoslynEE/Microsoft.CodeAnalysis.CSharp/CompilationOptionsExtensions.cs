// Stand-in for Roslyn internals (Microsoft.CodeAnalysis.CSharp.BinderFlags and the internal compilation options the
// expression compiler sets): the options are set on the real compiler through reflection, by name.
using System;
using System.Linq;
using System.Reflection;

namespace Microsoft.CodeAnalysis.CSharp
{
  [Flags]
  public enum BinderFlags : uint
  {
    None = 0,
    SuppressObsoleteChecks = 1 << 0,
    UnsafeRegion = 1 << 1,
    UncheckedRegion = 1 << 2,
    IgnoreAccessibility = 1 << 3,
    AllowAwaitInUnsafeContext = 1 << 4,
    IgnoreCorLibraryDuplicatedTypes = 1 << 5,
  }

  public static class CompilationOptionsExtensions
  {
    private const BindingFlags Internal = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    /// <summary>Lets a reference to a higher version of an assembly stand for the lower ones.</summary>
    public static CSharpCompilationOptions WithReferencesSupersedeLowerVersions(this CSharpCompilationOptions options, bool value)
    {
      var method = typeof(CSharpCompilationOptions).GetMethod("WithReferencesSupersedeLowerVersions", Internal);
      return method == null ? options : (CSharpCompilationOptions) method.Invoke(options, new object[] {value});
    }

    /// <summary>Sets the binder flags of the whole compilation (for example, to ignore accessibility).</summary>
    public static CSharpCompilationOptions WithTopLevelBinderFlags(this CSharpCompilationOptions options, BinderFlags flags)
    {
      var method = typeof(CSharpCompilationOptions).GetMethods(Internal).FirstOrDefault(x => x.Name == "WithTopLevelBinderFlags");
      if (method == null) return options;
      var flagsType = method.GetParameters()[0].ParameterType;
      ulong value = 0;
      foreach (BinderFlags flag in Enum.GetValues(typeof(BinderFlags)))
      {
        if (flag == BinderFlags.None || (flags & flag) == 0) continue;
        var name = flag.ToString();
        if (Enum.GetNames(flagsType).Contains(name))
          value |= Convert.ToUInt64(Enum.Parse(flagsType, name));
      }
      return (CSharpCompilationOptions) method.Invoke(options, new[] {Enum.ToObject(flagsType, value)});
    }
  }
}
