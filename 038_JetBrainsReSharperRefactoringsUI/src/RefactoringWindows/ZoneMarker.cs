/*
 * Makes the components in this namespace load only when the C# language zone is active.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Psi.CSharp;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
    [ZoneMarker]
    internal class ZoneMarker : IRequire<ILanguageCSharpZone>
    {
    }
}
