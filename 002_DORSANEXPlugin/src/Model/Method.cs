using System.Collections.Generic;
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// A method of a module. The id is set and IsPersisted raised once the method is stored; the IL hash
  /// is filled in for stored methods when their module's metadata is read.
  /// </summary>
  public class Method
  {
    public static readonly IEqualityComparer<Method> ByMethodIdComparer = new MethodIdComparer();

    public Method(Module module, MethodNameParts nameParts)
    {
      Module = module;
      NameParts = nameParts;
    }

    public MethodId Id { get; set; }
    public Module Module { get; }
    public MethodNameParts NameParts { get; }
    public bool IsPersisted { get; set; }
    public long? IlHash { get; set; }

    public override string ToString() => NameParts.ToString();

    private sealed class MethodIdComparer : IEqualityComparer<Method>
    {
      public bool Equals(Method x, Method y) => x?.Id == y?.Id;
      public int GetHashCode(Method obj) => obj.Id.GetHashCode();
    }
  }
}
