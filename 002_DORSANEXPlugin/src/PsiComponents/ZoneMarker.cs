/*
 * Makes the components in this namespace load only when the DORSANEX zone, PSI feature
 * implementations, C# language support, the daemon and code editing are all active.
 */
using DORSANEX.Plugin.SolutionComponents;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Feature.Services.Daemon;
using JetBrains.ReSharper.Feature.Services;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Resources.Shell;

namespace DORSANEX.Plugin.PsiComponents
{
    [ZoneMarker]
    public class ZoneMarker : IRequire<IDorsanexZone>, IRequire<PsiFeaturesImplZone>, IRequire<ILanguageCSharpZone>,
          IRequire<DaemonZone>, IRequire<ICodeEditingZone>
    {

    }
}
