/*
 * Parses the command line, registers the application's locks and then the application itself with
 * the shell, and runs the completion, stack-trace and template demonstrations in that order. All
 * three share one lifetime that ends when the using block is left.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Application.UI.Components;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Resources.Shell;

namespace CompletionAndTemplates
{
  /// <summary>
  /// Does the IDE's part for parts 034 and 037. Usage: CompletionAndTemplates.exe [--png folder] prefix name...
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      // --png is recognised only as the first argument, and both words are dropped: `--png shots
      // ab abc abd` gives folder shots, prefix ab and the names abc and abd.
      if (args.Length >= 2 && args[0] == "--png")
      {
        User.ScreenshotFolder = args[1];
        args = args.Skip(2).ToArray();
      }
      if (args.Length < 2)
      {
        Console.Error.WriteLine("Usage: CompletionAndTemplates.exe [--png folder] prefix name...");
        return 1;
      }
      var application = new UIApplication();
      Shell.Instance.Register(application.ShellLocks);
      Shell.Instance.Register(application);
      using (var definition = new LifetimeDefinition())
      {
        Completion.Run(definition.Lifetime, application, "var x = ", args[0], args.Skip(1).ToArray());
        StackTraces.Run(definition.Lifetime, application,
          "System.InvalidOperationException: Sequence contains no elements   at System.Linq.Enumerable.First[T](IEnumerable`1 source)   at Sample.Program.Main() in Program.cs:line 12");
        var folder = Path.Combine(Path.GetTempPath(), "CompletionAndTemplates");
        Directory.CreateDirectory(folder);
        Templates.Run(definition.Lifetime, application, folder);
      }
      return 0;
    }
  }
}
