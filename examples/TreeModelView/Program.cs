/*
 * Runs the tree model view example from the command line. After it reads an optional --png pair
 * and a filter, it registers shell locks, threading and a presentation service, then runs two
 * demonstrations under one lifetime. ShowOwnModel shows an ExampleModel in a form, then expands,
 * checks and quick-searches it, printing the visible rows along the way. It can also save a
 * picture, and it exports the view as plain text and as XML through a data context that holds the
 * descriptor and the view. ShowSolution builds a solution with one project per file argument,
 * prints the solution-to-projects tree, and lists the projects that the descriptor's quick search
 * accepts.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Progress;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using JetBrains.Psi.Features.UI.SolutionTree;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;

namespace TreeModelViewExample
{
  /// <summary>
  /// Does the IDE's part for part 033: shows a checked tree model view of a model of its own in a window, expands,
  /// checks and quick-searches it, exports it as text and XML through the export provider, then builds the
  /// solution → projects model of the project files on the command line and filters it by the name given first.
  /// Usage: TreeModelView.exe [--png file] filter project-file...
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      string png = null;
      // The --png pair is recognised only at the front of the arguments. Once it is cut off,
      // args[0] is the filter and the rest are project files, so "--png out.png core x.csproj"
      // gives the filter "core" and one project.
      if (args.Length >= 2 && args[0] == "--png")
      {
        png = args[1];
        args = args.Skip(2).ToArray();
      }
      // Only the filter is required; with no project files the run goes on and the solution simply
      // gets no projects.
      if (args.Length < 1)
      {
        Console.Error.WriteLine("Usage: TreeModelView.exe [--png file] filter project-file...");
        return 1;
      }

      var environment = new UIApplication();
      var actionManager = new ActionManager();
      var tooltipManager = new TooltipManager();
      var hookManager = new WindowsHookManager();
      // These registrations happen before either demonstration starts, so anything the
      // demonstrations look up through Shell.Instance is already in place.
      Shell.Instance.Register(environment.ShellLocks);
      Shell.Instance.Register(environment.Threading);
      Shell.Instance.Register(new ProjectModelElementPresentationService());

      // Disposing the definition at the end of the block ends the lifetime, and with it the data
      // context that ShowOwnModel creates on that lifetime.
      using (var lifetimeDefinition = new LifetimeDefinition())
      {
        var lifetime = lifetimeDefinition.Lifetime;
        ShowOwnModel(lifetime, environment, actionManager, tooltipManager, hookManager, png);
        ShowSolution(lifetime, environment, actionManager, tooltipManager, hookManager, args[0], args.Skip(1).ToArray());
      }
      return 0;
    }

    private static void ShowOwnModel(Lifetime lifetime, UIApplication environment, ActionManager actionManager, TooltipManager tooltipManager,
      WindowsHookManager hookManager, string png)
    {
      // Two roots: Fruits, holding Apples (Gala, Granny Smith) and Pears, and Vegetables, holding
      // Carrots and Leeks.
      var model = new ExampleModel();
      var fruits = model.Add(null, "Fruits");
      var apples = model.Add(fruits, "Apples");
      model.Add(apples, "Gala");
      model.Add(apples, "Granny Smith");
      model.Add(fruits, "Pears");
      var vegetables = model.Add(null, "Vegetables");
      model.Add(vegetables, "Carrots");
      model.Add(vegetables, "Leeks");

      var descriptor = new ExampleDescriptor(model, environment, tooltipManager, hookManager, actionManager);
      using (var form = new Form { Text = "Tree model view", Width = 320, Height = 260 })
      {
        // The descriptor is passed to the view as its controller, and the view also takes the
        // descriptor's presenter, so each node is drawn with its name as its text.
        var view = new ExampleView(model, descriptor, environment, tooltipManager, hookManager, actionManager)
        {
          Dock = DockStyle.Fill, Presenter = descriptor.Presenter
        };
        form.Controls.Add(view);
        form.Show();
        // DoEvents lets the form process its queued window messages, such as creating and painting
        // the view, before the next step reads the view.
        Application.DoEvents();

        view.ExpandAll();
        Application.DoEvents();
        Console.WriteLine("Expanded:");
        Console.Write(DevExpressTreeViewHelper.DumpNodesRecursive(view, visibleOnly: true));

        // Checking one of Apples' two children leaves them mixed, and the printed states show how
        // the view carries that up to Apples and Fruits. Checking Granny Smith next makes both
        // children of Apples checked.
        view.SetNodeState(model.GetNodes("Gala").Single(), CheckState.Checked);
        Console.WriteLine("Checked Gala: Apples " + view.GetNodeState(apples) + ", Fruits " + view.GetNodeState(fruits));
        view.SetNodeState(model.GetNodes("Granny Smith").Single(), CheckState.Checked);
        Console.WriteLine("Checked Granny Smith: Apples " + view.GetNodeState(apples) + ", Fruits " + view.GetNodeState(fruits));

        // The view is focused first so the typed keys reach it. The descriptor matches "lee"
        // against Leeks only, and the search text and the focused node are then printed.
        view.Focus();
        view.Type("lee");
        Console.WriteLine("Quick search \"" + view.QuickSearch.SearchText + "\": focused " + view.FocusedNode);
        // The filter is on only for the "matching rows" dump. It is turned off and the search is
        // cleared before the picture and the export, so both of those show the whole tree.
        view.QuickSearch.FilterChecked = true;
        Application.DoEvents();
        Console.WriteLine("Matching rows only:");
        Console.Write(DevExpressTreeViewHelper.DumpNodesRecursive(view, visibleOnly: true));
        view.QuickSearch.FilterChecked = false;
        view.QuickSearch.Clear();
        Application.DoEvents();

        // The bitmap has the view's size, and DrawToBitmap paints the view into it starting at the
        // origin.
        if (png != null)
          using (var bitmap = new System.Drawing.Bitmap(view.Width, view.Height))
          {
            view.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, view.Width, view.Height));
            bitmap.Save(png);
          }

        // The export provider takes the descriptor and the view from a data context, not as
        // arguments, so both are put into data rules under the browser's keys.
        var rules = DataRules.AddRule("Example", TreeModelBrowser.TREE_MODEL_DESCRIPTOR, descriptor)
          .AddRule("Example", TreeModelBrowserX.TREE_MODEL_VIEW, view);
        var context = actionManager.DataContexts.CreateWithDataRules(lifetime, rules);
        var provider = new TreeModelBrowserExportProvider(new UITaskExecutorSwitchingImplementation());
        foreach (var format in new[] { ExportTreeViewFormat.PlainText, ExportTreeViewFormat.Xml })
        {
          Console.WriteLine("Export as " + format + ":");
          // Each format gets its own stream, whose bytes are decoded as UTF-8 and trimmed of
          // trailing whitespace before printing.
          var output = new MemoryStream();
          provider.Export(context, format, false, output);
          Console.WriteLine(System.Text.Encoding.UTF8.GetString(output.ToArray()).TrimEnd());
        }
        form.Close();
      }
    }

    private static void ShowSolution(Lifetime lifetime, UIApplication environment, ActionManager actionManager, TooltipManager tooltipManager,
      WindowsHookManager hookManager, string filter, string[] projectFiles)
    {
      // Each path is made absolute first, so a relative path is resolved against the current
      // directory. The project is named after the file without its extension, so "src/Core.csproj"
      // gives a project named Core.
      var solution = new Solution("Example");
      foreach (var file in projectFiles)
      {
        var path = FileSystemPath.Parse(Path.GetFullPath(file));
        solution.GetSubItems().Add(new Project(path.NameWithoutExtension, path, new ProjectProperties(ProjectKind.PHYSICAL)));
      }
      var model = new SolutionProjectsModel(solution);
      var descriptor = new SolutionProjectsViewDescriptor(solution, environment, model, tooltipManager, hookManager, actionManager);

      Console.WriteLine("Solution → projects:");
      Print(model.Roots, "  ");
      Console.WriteLine("Projects matching \"" + filter + "\":");
      // Only the roots' direct children, the projects under the solution node, are tested against
      // the filter. The cast assumes each of them is a ProjectNode.
      foreach (var node in model.Roots.SelectMany(x => x.Children).Where(x => descriptor.QuickSearchMatches(x, filter)))
        Console.WriteLine("  " + ((SolutionProjectsModel.ProjectNode) node).Element.Name);
    }

    /// <summary>
    /// Walks the tree depth first and adds two spaces of indent per level. A node whose element is
    /// a project also shows the name of its project file, and the foreach cast expects every node
    /// to be a ProjectNode.
    /// </summary>
    private static void Print(System.Collections.Generic.IEnumerable<TreeModelNode> nodes, string indent)
    {
      foreach (SolutionProjectsModel.ProjectNode node in nodes)
      {
        var project = node.Element as IProject;
        Console.WriteLine(indent + node.Element.Name + (project == null ? "" : " (" + project.ProjectFileLocation.Name + ")"));
        Print(node.Children, indent + "  ");
      }
    }
  }
}
