/*
 * Tests TreeModelView, a DevExpress tree over an example fruit model. It covers initial display
 * and updates, check-state propagation, restoring expansion, checks and focus on a new model by
 * data value, quick search, and text and XML export. Host.Rows renders the shown rows as "name|"
 * strings, indented two spaces per level, which lets each assertion compare the whole visible tree
 * at once. Export goes through TreeModelBrowserExportProvider, which finds the descriptor and the
 * view in a data context, or calls TreeModelViewExport directly.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Progress;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.Lifetimes;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using TreeModelViewExample;
using Xunit;

namespace JetBrains.Psi.Features.UI.Tests
{
  public class TreeModelViewTests
  {
    [Fact]
    public void ViewShowsTheModelAndFollowsAnInsertAndARemoval()
    {
      var host = new Host().WithFruits();
      using (var view = host.CreateView())
      {
        // Top-level nodes are expanded initially, the rest are built when expanded.
        Assert.Equal("Fruits|  Apples|  Pears|Vegetables|  Carrots|  Leeks|", Host.Rows(view));

        view.ExpandAll(view.ModelToView(host.Node("Apples")));
        view.FocusedNode = view.ModelToView(host.Node("Pears"));
        // Changes made inside the update cookie reach the view as one update when the cookie is
        // disposed. This is the point where the view rebuilds and restores its state.
        using (host.Model.UpdateCookie())
        {
          host.Model.Add((ExampleNode) host.Node("Apples"), "Fuji");
          host.Model.Remove((ExampleNode) host.Node("Pears"));
        }

        // Rebuilt with the saved state: Apples stays expanded; focus falls back to the last child of Fruits.
        Assert.Equal("Fruits|  Apples|    Gala|    Granny Smith|    Fuji|Vegetables|  Carrots|  Leeks|", Host.Rows(view));
        Assert.Equal("Apples", view.FocusedNode.ToModel().DataValue);
      }
    }

    [Fact]
    public void CheckingPropagatesToParentsAndChildrenAndCanBeCancelled()
    {
      var host = new Host().WithFruits();
      using (var view = host.CreateView())
      {
        // Checking Gala leaves its sibling Granny Smith unchecked, so both Apples and Fruits
        // become Indeterminate.
        view.SetNodeState(host.Node("Gala"), CheckState.Checked);
        Assert.Equal(CheckState.Indeterminate, view.GetNodeState(host.Node("Apples")));
        Assert.Equal(CheckState.Indeterminate, view.GetNodeState(host.Node("Fruits")));
        Assert.Equal(2, view.ModelToView(host.Node("Fruits")).StateImageIndex);

        // Checking a parent checks every descendant, including Apples' children, which are not yet
        // built.
        view.SetNodeState(host.Node("Fruits"), CheckState.Checked);
        Assert.Equal(CheckState.Checked, view.GetNodeState(host.Node("Granny Smith")));
        Assert.Equal(CheckState.Checked, view.GetNodeState(host.Node("Apples")));

        // A cancelled change keeps that node's state while the rest of the toggle proceeds.
        view.NodeStateChanging += (sender, e) => e.Cancel = (string) e.Node.DataValue == "Pears";
        // Fruits is Checked, so the toggle unchecks its subtree. Pears refuses and stays Checked,
        // so Fruits ends as Indeterminate rather than Unchecked.
        view.ToggleNodeState(host.Node("Fruits"));
        Assert.Equal(CheckState.Checked, view.GetNodeState(host.Node("Pears")));
        Assert.Equal(CheckState.Unchecked, view.GetNodeState(host.Node("Gala")));
        Assert.Equal(CheckState.Indeterminate, view.GetNodeState(host.Node("Fruits")));
      }
    }

    [Fact]
    public void StateIsSavedAndRestoredAcrossAnotherModel()
    {
      var host = new Host().WithFruits();
      using (var view = host.CreateView())
      {
        view.ExpandAll(view.ModelToView(host.Node("Apples")));
        view.SetNodeState(host.Node("Granny Smith"), CheckState.Checked);
        view.ModelFocusedNode = host.Node("Gala");

        // The same names in a new model: expansion, checks and focus are found again by data value.
        var other = new Host().WithFruits();
        // Assigning a new model rebuilds the view and carries the saved state over, matching nodes
        // by name.
        view.Model = other.Model;

        Assert.Equal("Fruits|  Apples|    Gala|    Granny Smith|  Pears|Vegetables|  Carrots|  Leeks|", Host.Rows(view));
        Assert.Same(other.Node("Gala"), view.ModelFocusedNode);
        Assert.Equal(CheckState.Checked, view.GetNodeState(other.Node("Granny Smith")));
        // Only Granny Smith is checked under Apples, so Apples computes to Indeterminate.
        Assert.Equal(CheckState.Indeterminate, view.GetNodeState(other.Node("Apples")));
      }
    }

    [Fact]
    public void QuickSearchFocusesMatchesAndFiltersRows()
    {
      var host = new Host().WithFruits();
      using (var view = host.CreateView())
      {
        // Of the names, only Pears and Carrots contain "ar", and Pears comes first in row order,
        // so it gets focus.
        view.Type("ar");
        Assert.True(view.QuickSearch.Visible);
        Assert.Equal("Pears", view.FocusedNode.ToModel().DataValue);
        Host.Press(view, Keys.Down);
        Assert.Equal("Carrots", view.FocusedNode.ToModel().DataValue);
        // Carrots is the last match, so Down stays on it instead of wrapping around.
        Host.Press(view, Keys.Down);
        Assert.Equal("Carrots", view.FocusedNode.ToModel().DataValue);

        view.QuickSearch.FilterChecked = true;
        // The filter keeps the matching rows together with their ancestors.
        Assert.Equal("Fruits|  Pears|Vegetables|  Carrots|", Host.Rows(view));

        // Backspace widens the search; Escape ends it and shows every row again.
        Host.Press(view, Keys.Back);
        Assert.Equal("a", view.QuickSearch.SearchText);
        Host.Press(view, Keys.Escape);
        Assert.False(view.QuickSearch.Visible);
        Assert.Equal("Fruits|  Apples|  Pears|Vegetables|  Carrots|  Leeks|", Host.Rows(view));
        view.QuickSearch.FilterChecked = false;
      }
    }

    [Fact]
    public void ExportWritesTheShownTreeAsTextAndXml()
    {
      var host = new Host().WithFruits();
      using (var view = host.CreateView())
      {
        var provider = new TreeModelBrowserExportProvider(new UITaskExecutorSwitchingImplementation());
        var context = host.ActionManager.DataContexts.CreateWithDataRules(Lifetime.Eternal,
          DataRules.AddRule("Test", TreeModelBrowser.TREE_MODEL_DESCRIPTOR, host.Descriptor).AddRule("Test", TreeModelBrowserX.TREE_MODEL_VIEW, view));

        // Plain text uses two-space indentation and includes Apples' children, although Apples is
        // collapsed in the view.
        Assert.Equal("Fruits\n  Apples\n    Gala\n    Granny Smith\n  Pears\nVegetables\n  Carrots\n  Leeks\n",
          Export(provider, context, ExportTreeViewFormat.PlainText, false).Replace("\r\n", "\n"));
        // XML nests child nodes inside their parent's element, and the cell value becomes an
        // attribute.
        Assert.Contains("<node column0=\"Apples\">\n      <node column0=\"Gala\" />",
          Export(provider, context, ExportTreeViewFormat.Xml, false).Replace("\r\n", "\n"));

        view.FocusedNode = view.ModelToView(host.Node("Carrots"));
        // With onlySelection, only the focused Carrots is exported, together with its ancestor
        // Vegetables.
        Assert.Equal("Vegetables\n  Carrots\n", Export(provider, context, ExportTreeViewFormat.PlainText, true).Replace("\r\n", "\n"));
      }
    }

    [Fact]
    public void XmlExportNamesEachCellAfterItsColumnCaption()
    {
      var host = new Host().WithFruits();
      using (var view = host.CreateView())
      {
        view.ModelColumn.Caption = "Fruit name";
        view.AddColumn().Caption = "Fruit name";
        var output = new MemoryStream();
        TreeModelViewExport.ExportTreeView(view, ExportTreeViewFormat.Xml, false, output, null);

        // The space in the caption is encoded as _x0020_, and the second identical caption gets a
        // _2 suffix. The added column has no value, so its attribute is empty.
        Assert.Contains("<node Fruit_x0020_name=\"Gala\" Fruit_x0020_name_2=\"\" />", Encoding.UTF8.GetString(output.ToArray()));
      }
    }

    [Fact]
    public void ExportNeedsAnExportableDescriptorAndAView()
    {
      var host = new Host().WithFruits();
      var provider = new TreeModelBrowserExportProvider(new UITaskExecutorSwitchingImplementation());
      var noView = host.ActionManager.DataContexts.CreateWithDataRules(Lifetime.Eternal,
        DataRules.AddRule("Test", TreeModelBrowser.TREE_MODEL_DESCRIPTOR, host.Descriptor));
      // A descriptor alone makes the provider applicable, but without a view in the context no
      // exporter is returned.
      Assert.True(provider.IsApplicable(noView, ExportTreeViewFormat.Xml));
      Assert.Null(provider.GetExporter(noView, ExportTreeViewFormat.Xml, false, out _, out _));

      var none = host.ActionManager.DataContexts.CreateWithDataRules(Lifetime.Eternal, new IDataRule[0]);
      // A context holding nothing is not applicable at all.
      Assert.False(provider.IsApplicable(none, ExportTreeViewFormat.Xml));
    }

    private static string Export(TreeModelBrowserExportProvider provider, IDataContext context, ExportTreeViewFormat format, bool onlySelection)
    {
      var output = new MemoryStream();
      Assert.True(provider.Export(context, format, onlySelection, output));
      // The writer may start with a UTF-8 byte order mark, which decodes to U+FEFF and is stripped
      // before comparing.
      return Encoding.UTF8.GetString(output.ToArray()).TrimStart('\uFEFF');
    }
  }
}
