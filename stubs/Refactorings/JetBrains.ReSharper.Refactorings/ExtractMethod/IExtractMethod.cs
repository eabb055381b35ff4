// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.ExtractMethod.IExtractMethod): an extract
// method: the method's name, staticness, access, parameters and return value, its checks and its preview.
using System.Collections.Generic;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Refactorings.ExtractMethod
{
  public interface IExtractMethod
  {
    string Name { get; set; }
    bool MakeStatic { get; set; }
    bool CanBeStatic { get; }
    bool CanBeInstance { get; }
    AccessRights AccessRights { get; set; }
    ExtractMethodParameters Parameters { get; }
    IEnumerable<string> ReturnValueChoices { get; }
    string ReturnValue { get; set; }
    bool IsValid { get; }
    bool IsSupportedAccessRights(AccessRights accessRights);
    bool IsValidName(string name);
    string PreviewDeclaration();
  }
}
