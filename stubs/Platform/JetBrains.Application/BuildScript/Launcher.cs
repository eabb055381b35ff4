// Stand-in for the IDE platform's build script (JetBrains.Application.BuildScript.Install.Launcher): the native
// launchers that start a managed method. Plain: a launcher is its configuration and executable file; stuffing
// keeps the clean launcher's file as it is (the build pipeline that embeds resources and signs is not rebuilt).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Application.BuildScript.Compile;
using JetBrains.Application.BuildScript.Compile.CodeSigning;
using JetBrains.Application.BuildScript.Helpers;
using JetBrains.Application.BuildScript.PreCompile.ManagedProjectsStuffing.DevKit;
using JetBrains.Build.Running;
using JetBrains.Interop.WinApi;
using JetBrains.Util;

namespace JetBrains.Application.BuildScript.Install.Launcher
{
  public enum LauncherSubsystem
  {
    Console,
    Windows
  }

  /// <summary>A launcher's processor architecture and subsystem; equal configurations are one launcher.</summary>
  public sealed class LauncherConfig : IEquatable<LauncherConfig>
  {
    public LauncherConfig(ProcessorArchitecture architecture, LauncherSubsystem subsystem = LauncherSubsystem.Console)
    {
      Architecture = architecture;
      Subsystem = subsystem;
    }

    public ProcessorArchitecture Architecture { get; }
    public LauncherSubsystem Subsystem { get; }

    /// <summary>What follows the product name in the launcher's file name: ".x86", ".amd64".</summary>
    public string GetDefaultExeFileSuffix() => "." + Architecture.ToString().ToLowerInvariant();

    public bool Equals(LauncherConfig other) => other != null && Architecture == other.Architecture && Subsystem == other.Subsystem;
    public override bool Equals(object obj) => Equals(obj as LauncherConfig);
    public override int GetHashCode() => (int) Architecture * 31 + (int) Subsystem;
    public override string ToString() => Architecture + " " + Subsystem;
  }

  public sealed class CleanLauncherCompileTimeArtifact
  {
    public CleanLauncherCompileTimeArtifact(LauncherConfig configuration, FileSystemPath executable)
    {
      Configuration = configuration;
      Executable = executable;
    }

    public LauncherConfig Configuration { get; }
    public FileSystemPath Executable { get; }
  }

  public sealed class StuffedLauncherArtifact
  {
    public StuffedLauncherArtifact(FileSystemPath executable)
    {
      Executable = executable;
    }

    public FileSystemPath Executable { get; }
  }

  public static class LauncherCommandLine
  {
    public enum Name
    {
      LAUNCHER_ARG_TOUCH,
      LAUNCHER_ARG_IGNORE_ENV_CONFIG,
      LAUNCHER_ARG_SKIP_UPDATES
    }
  }

  /// <summary>The arguments a launcher passes itself; rendering freezes the builder.</summary>
  public sealed class LauncherCommandLineBuilder
  {
    private readonly List<string> myArgs = new List<string>();
    private bool myFrozen;

    public void AddArgsForRunningManagedMethod(string assemblyName, string typeName, string methodName)
    {
      Add(assemblyName);
      Add(typeName);
      Add(methodName);
    }

    public void AddArg(LauncherCommandLine.Name name) => Add(name.ToString());

    public void AddArg(LauncherCommandLine.Name name, string value) => Add(name + "=" + value);

    private void Add(string arg)
    {
      if (myFrozen) throw new InvalidOperationException("The launcher command line is frozen");
      myArgs.Add(arg);
    }

    /// <summary>The arguments, one a line.</summary>
    public string RenderAsResourceAndFreeze()
    {
      myFrozen = true;
      return string.Join("\n", myArgs);
    }
  }

  public static class LauncherInstaller
  {
    public static Task<StuffedLauncherArtifact> StuffLauncherAsync(CleanLauncherCompileTimeArtifact launcher, string[] commandLines, ProductNameAndVersionArtifact version,
      IAuthenticodeSigningService signer, IBuildTaskHost tasker, BuildStaThreadHelper staer, BuildChainFlavor flavor, ILogger logger) =>
      Task.FromResult(new StuffedLauncherArtifact(launcher.Executable));
  }
}
