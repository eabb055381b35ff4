/*
 * Starts the external WinForms designer process by checking the command line and then hosting
 * WinFormsDesignerEndPoint in a separate AppDomain whose cache is a new temporary directory. After
 * Start returns or throws, the domain is unloaded and the directory deleted. Each step catches and
 * prints its own exception, so the later cleanup still runs.
 */
using System;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External
{
  public static class EntryPoint
  {
    [STAThread]
    public static int Main()
    {
      var args = Environment.GetCommandLineArgs();
      // GetCommandLineArgs puts the program path at index 0, so 2 or 3 entries mean an id plus an
      // optional run source.
      if (args.Length < 2 || args.Length > 3)
      {
        Console.WriteLine("wrong args count");
        return 1;
      }

      return Run(args);
    }

    // The designer's own types are first touched here, so the check above also runs where WPF is missing (Mono).
    private static int Run(string[] args)
    {
      var id = args[1];
      var runSource = string.Empty;
      if (args.Length > 2) runSource = args[2];
      var tempDirectory = FileSystemDefinition.CreateTemporaryDirectory(CompanySpecificFolderLocations.TempFolder, "WinFormsDesigner");
      
      var setup = AppDomain.CurrentDomain.SetupInformation;
      setup.CachePath = tempDirectory.FullPath;
      setup.ApplicationName = "Rider external WinForm designer";
      var subdomain = AppDomain.CreateDomain("WINFORMS DESIGNER", null, setup);
      // The endpoint lives inside the subdomain and is reached through a proxy.
      var entryPoint = subdomain.CreateInstanceAndUnwrap(typeof(WinFormsDesignerEndPoint).Assembly.FullName, typeof(WinFormsDesignerEndPoint).FullName) as WinFormsDesignerEndPoint;
      if (entryPoint == null) return 1;

      try
      {
        entryPoint.Start(id, runSource);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      try
      {
        AppDomain.Unload(subdomain);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      try
      {
        tempDirectory.Delete();
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }


      // The result is 0 even when Start or cleanup failed; 1 only reports bad arguments or a
      // missing endpoint.
      return 0;
    }
  }
}
