using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using TreeModelViewExample;
using Xunit;

// WinForms controls of Mono must not be made on several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JetBrains.Psi.Features.UI.Tests
{
  /// <summary>The host's part: the IDE's services, the example's model of names, its descriptor and view.</summary>
  public class Host
  {
    public readonly UIApplication Environment = new UIApplication();
    public readonly ActionManager ActionManager = new ActionManager();
    public readonly ExampleModel Model = new ExampleModel();
    public readonly ExampleDescriptor Descriptor;

    public Host()
    {
      Descriptor = new ExampleDescriptor(Model, Environment, new TooltipManager(), new WindowsHookManager(), ActionManager);
    }

    /// <summary>Fruits (Apples (Gala, Granny Smith), Pears), Vegetables (Carrots, Leeks).</summary>
    public Host WithFruits()
    {
      var fruits = Model.Add(null, "Fruits");
      var apples = Model.Add(fruits, "Apples");
      Model.Add(apples, "Gala");
      Model.Add(apples, "Granny Smith");
      Model.Add(fruits, "Pears");
      var vegetables = Model.Add(null, "Vegetables");
      Model.Add(vegetables, "Carrots");
      Model.Add(vegetables, "Leeks");
      return this;
    }

    public ExampleView CreateView()
    {
      var view = new ExampleView(Model, Descriptor, Environment, new TooltipManager(), new WindowsHookManager(), ActionManager)
      {
        Width = 300, Height = 400, Presenter = Descriptor.Presenter
      };
      view.CreateControl();
      return view;
    }

    public TreeModelNode Node(string name) => Model.GetNodes(name).Single();

    /// <summary>The shown rows, "|" after each.</summary>
    public static string Rows(TreeModelView view) =>
      DevExpressTreeViewHelper.DumpNodesRecursive(view, visibleOnly: true).Replace(System.Environment.NewLine, "|");

    /// <summary>A key as the keyboard gives it to the control: a dialog key, else a key down.</summary>
    public static void Press(Control control, Keys key)
    {
      var flags = BindingFlags.Instance | BindingFlags.NonPublic;
      if (!(bool) typeof(Control).GetMethod("ProcessDialogKey", flags).Invoke(control, new object[] { key }))
        typeof(Control).GetMethod("OnKeyDown", flags).Invoke(control, new object[] { new KeyEventArgs(key) });
    }
  }
}
