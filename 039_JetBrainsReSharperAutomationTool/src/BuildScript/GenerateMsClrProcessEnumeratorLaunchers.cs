using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Compile;
using JetBrains.Application.BuildScript.Compile.CodeSigning;
using JetBrains.Application.BuildScript.Helpers;
using JetBrains.Application.BuildScript.Install.Launcher;
using JetBrains.Application.BuildScript.PreCompile.ManagedProjectsStuffing.DevKit;
using JetBrains.Application.BuildScript.Solution;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Build;
using JetBrains.Build.Running;
using JetBrains.Interop.WinApi;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Threading;

namespace JetBrains.ReSharperAutomationTools.ReSharperHost.MsClrProcessEnumerator.Worker.BuildScript
{
  public static class GenerateMsClrProcessEnumeratorLaunchers
  {
    /// <summary>
    /// Product name written into each stuffed launcher's version information.
    /// </summary>
    public static readonly string LauncherProductName = "RiderClrProcessEnumerator";

    [BuildStep]
    public static async Task<SubplatformFileForPackagingFast[]> CreateLaunchers(Lifetime lifetime, [NotNull] ICollection<CleanLauncherCompileTimeArtifact> launchersClean, IAuthenticodeSigningService signer, AllAssembliesOnSources allass, BuildChainFlavor buildflavor, IBuildTaskHost tasker, BuildStaThreadHelper staer, ILogger logger)
    {
      // The same subplatform serves as the presence check and as the owner of every produced file.
      var sname = new SubplatformName((RelativePath) @"ReSharperAutomationTools\src\ReSharperHost");
      if (!allass.Has(sname))
        return EmptyArray.GetInstance<SubplatformFileForPackagingFast>();
      // An artifact is stuffed only if its Configuration is contained in this array, so other
      // architectures and non-console subsystems are dropped.
      var configs = new[]
      {
        new LauncherConfig(ProcessorArchitecture.X86, LauncherSubsystem.Console),
        new LauncherConfig(ProcessorArchitecture.AMD64, LauncherSubsystem.Console)
      };
      return await launchersClean.Where(cleanLauncherArtifact => configs.Contains(cleanLauncherArtifact.Configuration)).Select(
               async cleanLauncherArtifact =>
               {
                 // Yields through the build task host before the per-artifact work begins.
                 await tasker.Yield(lifetime);
                 var cb = new LauncherCommandLineBuilder();
                 // Arguments are the worker assembly name, the entry-point type and the method to
                 // invoke.
                 cb.AddArgsForRunningManagedMethod(
                     "JetBrains.ReSharperAutomationTools.ReSharperHost.MsClrProcessEnumerator.Worker",
                     "JetBrains.ReSharperAutomationTools.ReSharperHost.MsClrProcessEnumerator.Worker.EntryPoint",
                     "Main"
                   );
                 cb.AddArg(LauncherCommandLine.Name.LAUNCHER_ARG_TOUCH, new Version(4, 0, 0, 0).ToString());
                 cb.AddArg(LauncherCommandLine.Name.LAUNCHER_ARG_IGNORE_ENV_CONFIG);
                 cb.AddArg(LauncherCommandLine.Name.LAUNCHER_ARG_SKIP_UPDATES);
                 var preInstallVersionInformationArtifact
                  = new ProductNameAndVersionArtifact(
                      "ExampleVendor",
                      "ExampleVendor, Inc",
                      LauncherProductName, // name
                      GlobalDefines.SemanticVersion
                    );

                 // The builder is rendered as a resource and frozen, so it must be fully populated
                 // before this call.
                 var stuffedLauncherArtifact
                  = await LauncherInstaller.StuffLauncherAsync(
                      cleanLauncherArtifact,
                      new[] {cb.RenderAsResourceAndFreeze()},
                      preInstallVersionInformationArtifact,
                      signer,
                      tasker,
                      staer,
                      buildflavor,
                      logger
                    );

                 return new SubplatformFileForPackagingFast(
                     sname,
                     stuffedLauncherArtifact.Executable,
                     PackageFileRole.BINARY
                   );
               }
             )
        .ContinueWhenCatchAll(logger);
    }
  }
}
