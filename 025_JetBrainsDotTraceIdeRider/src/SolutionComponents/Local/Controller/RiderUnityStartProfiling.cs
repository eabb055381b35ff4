/*
 * Handles Unity profiling requests from the frontend. A version check comes first: an unknown
 * version asks the user, and one below 2018.3 is refused. A request carrying the pid of a running
 * editor only records that editor's executable path and tells the user to close it. A later
 * request without a pid profiles the recorded path, or the request's heuristic path when nothing
 * was recorded. The recorded path is kept across requests and is replaced only when a new pid
 * arrives.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.Argument;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.ProjectModel;
using JetBrains.Rider.Model;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Controller
{
  [SolutionComponent]
  public class RiderUnityStartProfiling
  {
    private const string Caption = "Profile Unity Project";

    private const string CloseEditorText =
      "The profiler is not attached to the Unity Editor. To profile your Unity project:\n" +
      "1. Save changes in the Unity Editor.\n" +
      "2. Close the Unity Editor.\n" +
      "3. In Rider, click the 'Profile' button. The Unity Editor will be restarted with the attached profiler.\n" +
      "4. After you finish profiling the project, we recommend that you restart the Unity Editor in order to detach the profiler.";

    private const string CantDetectUnityPathText =
      "Unable to detect the path to the Unity Editor. Please contact JetBrains Rider support";

    private const string UnityVersionIsNotSupported =
      "Unable to start profiling: Unity 2018.3 or later required";

    private const string UnityVersionIsUnknown =
      "Unable to determine Unity version. Profiling is supported only for Unity 2018.3 or later. Do you want to run profiling?";

    private readonly RiderDotTraceHost myHost;
    private readonly RiderSessionLauncher mySessionLauncher;
    private readonly IProfileConfigurationManager myConfigurationManager;

    private readonly ILogger myLogger = Logger.GetLogger<RiderUnityStartProfiling>();
    /// <summary>
    /// Set when a pid-carrying request resolves the editor's executable. Read by later pid-less
    /// requests to relaunch that same editor under the profiler.
    /// </summary>
    [CanBeNull] private string myPreviousRequestFilePath;

    /// <summary>
    /// Compared through ParseVersion's major.minor result, so 2018.3 and later pass while 2018.2 is
    /// refused.
    /// </summary>
    private readonly Version2 myMinimumSupportedVersion = new Version2(2018, 3);

    public RiderUnityStartProfiling(Lifetime lifetime, RiderDotTraceHost host, RiderSessionLauncher sessionLauncher,
      IProfileConfigurationManager configurationManager)
    {
      myHost = host;
      mySessionLauncher = sessionLauncher;
      myConfigurationManager = configurationManager;
      myHost.RdHost.UnityProfileRequest.Advise(lifetime, request =>
      {
        var version = ParseVersion(request.Version);
        if (version == null)
        {
          // A missing version lets the user decide; answering no cancels the request.
          if (!MessageBox.ShowYesNo(UnityVersionIsUnknown, Caption))
            return;
        }
        else if (version < myMinimumSupportedVersion)
        {
          MessageBox.ShowError(UnityVersionIsNotSupported, Caption);
          return;
        }

        var unityPid = request.Pid;
        if (unityPid != null)
        {
          try
          {
            myPreviousRequestFilePath = GetUnityExePath(unityPid.Value);
            MessageBox.ShowInfo(CloseEditorText, Caption);
          }
          catch (ArgumentException ex)
          {
            myLogger.Info($"Process with pid {unityPid} is not running'");
            myLogger.LogExceptionSilently(ex);
            TryProfile(request.HeuristicPath, request.Arguments);
          }
        }
        else
        {
          // The recorded editor path wins over the heuristic one, so the relaunched editor is the
          // one the user was asked to close.
          var path = !myPreviousRequestFilePath.IsNullOrEmpty() ? myPreviousRequestFilePath : request.HeuristicPath;
          TryProfile(path, request.Arguments);
        }
      });
    }

    /// <summary>
    /// Keeps only the major and minor parts: "2019.4.1f1" splits into ["2019", "4", "1f1"] and
    /// gives Version2(2019, 4). A null string returns null, which makes the handler ask the user. A
    /// string with no dot throws ApplicationException, and non-numeric parts throw from uint.Parse.
    /// </summary>
    private static Version2 ParseVersion([CanBeNull] string version)
    {
      if (version == null)
        return null;
      var split = version.Split('.');
      if (split.Length < 2)
        throw new ApplicationException("Wrong unity version is received: " + version);
      return new Version2(uint.Parse(split[0]), uint.Parse(split[1]));
    }

    private string GetUnityExePath(int pid)
    {
      var unityProcess = Process.GetProcessById(pid);
      myLogger.Info("Unity editor process path: '" + unityProcess.StartInfo.FileName +
                    "', mainModule path: '" + unityProcess.MainModule.FileName + "'");
      // For a process obtained by id, StartInfo.FileName is typically empty, so the main module's
      // file path serves as the fallback.
      var result = unityProcess.StartInfo.FileName;
      if (result.IsNullOrEmpty())
        result = unityProcess.MainModule.FileName;
      return result;
    }

    private void TryProfile(string path, string arguments)
    {
      // A null path means no editor location is known, so the user gets an error and no session
      // starts.
      if (path != null)
      {
        myLogger.Info("Starting profiler, path:'{0}', arguments:'{1}'", path, arguments);
        mySessionLauncher.StartNewSession(BuildConfiguration(path, arguments), myHost);
      }
      else
      {
        MessageBox.ShowError(CantDetectUnityPathText, Caption);
      }
    }

    private ProfileConfiguration BuildConfiguration(string path, string arguments)
    {
      var exePath = FileSystemPath.Parse(path).ToString();
      var argument = CreateArgument(arguments, exePath);

      var configuration =
        myConfigurationManager.BuildProfileConfiguration(
          ConfigurationSource.StartWithDialogDefaults, null,
          IdeProfilingConfiguration.Create(argument));

      if (myLogger.IsTraceEnabled())
      {
        if (argument != null)
          myLogger.Trace("ArgumentXML: {0}", HostXmlUtil.ToXmlString(argument));
        myLogger.Trace("ConfigurationXML: {0}", HostXmlUtil.ToXmlString(configuration));
      }

      return configuration;
    }

    /// <summary>
    /// Only the arguments and executable path are set; every other UnityArgument property keeps its
    /// default.
    /// </summary>
    [CanBeNull]
    private static IArgument CreateArgument(string arguments, string exePath)
    {
      return new UnityArgument()
      {
        Arguments = arguments,
        FileName = exePath
      };
    }
  }
}
