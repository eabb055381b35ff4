/*
 * FillCategories rebuilds the tree from AvailableTemplates, restores the previous choice and calls
 * FillTemplates. FillTemplates filters again by the chosen node, fills the template list and the
 * quick list, and fires SelectedTemplateChanged. A new bound store, the panel becoming visible and
 * a stored-templates change each rerun FillCategories. The tree nodes' Tag carries the choice: a
 * root holds its IScopeCategoryUIProvider (null for "All templates"), a child holds its tag
 * string, and GetCurrentFilter and TagUids read the choice back from them. A drag carries the
 * selected templates' UIDs as a Guid[] to TagUids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.LiveTemplates.UI.ToolWindow
{
  /// <summary>
  /// Lists the templates of one kind stored in a settings store. The tree on the left holds "All templates" and the
  /// shell's scope categories, each with the categories (tags) of its templates; the list on the right holds the
  /// templates of the node chosen, available in the real scope points when some are given. Templates dragged onto a
  /// tag are tagged with it. With a quick list, the chosen scope category's quick list is listed under the templates.
  /// The panel fills the control it is put in.
  /// </summary>
  public class TemplatesFilterPanel : UserControl
  {
    public static readonly DataConstant<TemplatesFilter> CurrentFilterDataConstant =
      new DataConstant<TemplatesFilter>("TemplatesFilterPanel.CurrentFilter");

    public static readonly DataConstant<Template> SelectedTemplateDataConstant =
      new DataConstant<Template>("TemplatesFilterPanel.SelectedTemplate");

    private readonly Lifetime myLifetime;
    private readonly TemplatesExplorerParams myParams;
    private readonly Signal<Template> mySelectedTemplateChanged;
    private readonly TreeView myCategories;
    private readonly ListView myTemplates;
    private readonly ListView myQuickList;
    /// <summary>
    /// Set by CancelDrag and cleared at the start of each drag; Drop does nothing while it is set.
    /// </summary>
    private bool myDragCancelled;

    public TemplatesFilterPanel(Lifetime lifetime, [NotNull] TemplatesExplorerParams parameters,
      [CanBeNull] IProperty<bool> controlIsVisible = null)
    {
      myLifetime = lifetime;
      myParams = parameters;
      mySelectedTemplateChanged = new Signal<Template>(lifetime, "TemplatesFilterPanel.SelectedTemplateChanged");
      BoundSettingsStore = new Property<IContextBoundSettingsStore>(lifetime, "TemplatesFilterPanel.BoundSettingsStore", parameters.InitialStore);

      Dock = DockStyle.Fill;
      myCategories = new TreeView { Name = "Categories", Dock = DockStyle.Left, Width = 160, HideSelection = false, AllowDrop = true };
      myTemplates = new ListView
      {
        Name = "Templates", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false,
        CheckBoxes = parameters.ShowCheckboxes
      };
      myTemplates.Columns.Add("Shortcut", 110);
      myTemplates.Columns.Add("Description", 220);
      if (parameters.ShowMnemonics) myTemplates.Columns.Add("Key", 40);
      myQuickList = new ListView
      {
        Name = "QuickList", Dock = DockStyle.Bottom, Height = 90, View = View.Details, FullRowSelect = true, HideSelection = false,
        Visible = parameters.UseQuicklist
      };
      myQuickList.Columns.Add("Quick list", 330);
      // WinForms docks controls in reverse order of the collection, so the Fill list, added first,
      // is laid out last and takes only the space left by the bottom quick list and the left tree.
      Controls.Add(myTemplates);
      Controls.Add(myQuickList);
      Controls.Add(myCategories);

      // Choosing any node, root or tag, refills the list for it.
      myCategories.AfterSelect += (sender, args) => FillTemplates();
      myTemplates.SelectedIndexChanged += (sender, args) => mySelectedTemplateChanged.Fire(GetSelectedTemplate());
      myTemplates.ItemChecked += (sender, args) => mySelectedTemplateChanged.Fire(GetSelectedTemplate());
      myTemplates.ItemDrag += (sender, args) => StartDrag();
      // Only drags carrying a Guid[], as StartDrag makes, may drop on the tree.
      myCategories.DragEnter += (sender, args) => args.Effect = args.Data.GetDataPresent(typeof(Guid[])) ? DragDropEffects.Move : DragDropEffects.None;
      myCategories.DragDrop += (sender, args) => Drop(args);

      // A new store changes which templates exist, so the whole tree is rebuilt.
      BoundSettingsStore.Change.Advise(lifetime, args => FillCategories());
      // Refills only when the control turns visible (New is true), not when it is hidden.
      if (controlIsVisible != null && parameters.ListenSettingsEvents)
        controlIsVisible.Change.Advise(lifetime, args => { if (args.New) FillCategories(); });
      if (parameters.ListenSettingsEvents)
        StoredTemplatesProvider.Instance.TemplatesChanged.Advise(lifetime, FillCategories);
      // Initial fill, so the panel lists templates before any event arrives.
      FillCategories();
    }

    /// <summary>The store the templates are read from and the explorer's actions work on.</summary>
    public IProperty<IContextBoundSettingsStore> BoundSettingsStore { get; }

    public ISignal<Template> SelectedTemplateChanged => mySelectedTemplateChanged;

    /// <summary>Raised when the panel is first shown.</summary>
    public event EventHandler Loaded;

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      Loaded?.Invoke(this, e);
    }

    /// <summary>The one template selected (with check boxes, checked); null when none or several are.</summary>
    [CanBeNull]
    public Template GetSelectedTemplate()
    {
      var selected = SelectedTemplates();
      // Two checked templates give null here, as do none.
      return selected.Count == 1 ? selected[0] : null;
    }

    /// <summary>
    /// The scope category is the root's Tag, taken from the parent when a tag node is chosen; the
    /// tag is set only for a child node. Example: choosing tag "loops" under category C gives C and
    /// "loops"; choosing "All templates" gives null and null; a tag under "All templates" gives
    /// null and that tag.
    /// </summary>
    public TemplatesFilter GetCurrentFilter() =>
      new TemplatesFilter(myParams.Applicability, (myCategories.SelectedNode?.Parent ?? myCategories.SelectedNode)?.Tag as IScopeCategoryUIProvider,
        myCategories.SelectedNode?.Parent != null ? (string) myCategories.SelectedNode.Tag : null, SelectedTemplates(),
        myQuickList.SelectedItems.Cast<ListViewItem>().Select(item => (Guid) item.Tag).ToList(), BoundSettingsStore.Value);

    /// <summary>Tags the templates with the ids (adds the category) and saves them; the tag is then chosen.</summary>
    public void TagUids(IEnumerable<Guid> uids, string tag)
    {
      var store = BoundSettingsStore.Value;
      // Captured before FillCategories replaces every node, so the same root can be found again
      // afterwards.
      var provider = (myCategories.SelectedNode?.Parent ?? myCategories.SelectedNode)?.Tag as IScopeCategoryUIProvider;
      foreach (var uid in uids)
      {
        var template = StoredTemplatesProvider.Instance.GetTemplate(store, uid);
        // Templates missing from the store, or already carrying the tag, are skipped, so no
        // duplicate tag is added and nothing is saved for them.
        if (template == null || template.Categories.Contains(tag)) continue;
        template.Categories.Add(tag);
        StoredTemplatesProvider.Instance.SaveTemplate(template, store);
      }
      FillCategories();
      // Providers are matched by reference; Nodes[0] is "All templates". If the tag node is absent
      // under that root (its templates not presented by the provider), the root itself is chosen.
      var root = myCategories.Nodes.Cast<TreeNode>().FirstOrDefault(node => node.Tag == provider) ?? myCategories.Nodes[0];
      myCategories.SelectedNode = root.Nodes.Cast<TreeNode>().FirstOrDefault(node => (string) node.Tag == tag) ?? root;
    }

    /// <summary>A drag of templates that has not been dropped yet drops nothing.</summary>
    public void CancelDrag() => myDragCancelled = true;

    private List<Template> SelectedTemplates()
    {
      // Checked rows win only when at least one is checked; otherwise the highlighted rows count.
      var items = myParams.ShowCheckboxes && myTemplates.CheckedItems.Count > 0
        ? myTemplates.CheckedItems.Cast<ListViewItem>()
        : myTemplates.SelectedItems.Cast<ListViewItem>();
      return items.Select(item => (Template) item.Tag).ToList();
    }

    /// <summary>The templates of the kind, available in a real point when some are given.</summary>
    private IList<Template> AvailableTemplates()
    {
      var store = BoundSettingsStore.Value;
      // Without a store there is nothing to read, so the tree shows only empty roots.
      if (store == null) return new Template[0];
      var templates = StoredTemplatesProvider.Instance.EnumerateTemplates(store, myParams.Applicability);
      if (myParams.RealScopePoints == null) return templates;
      // Materialized once so the points are not enumerated again for every template.
      var points = myParams.RealScopePoints.ToList();
      // A template passes when some real point is a subset of one of its scope points.
      return templates.Where(template => template.ScopePoints.Any(point => points.Any(real => real.IsSubsetOf(point)))).ToList();
    }

    /// <summary>
    /// Without the shell component the tree has only the "All templates" root.
    /// </summary>
    private static IEnumerable<IScopeCategoryUIProvider> ScopeCategories() =>
      Shell.Instance.TryGetComponent<IViewable<IScopeCategoryUIProvider>>() ?? Enumerable.Empty<IScopeCategoryUIProvider>();

    private void FillCategories()
    {
      // Read before the nodes are cleared; after Clear the old SelectedNode is gone.
      var chosenProvider = (myCategories.SelectedNode?.Parent ?? myCategories.SelectedNode)?.Tag;
      var chosenTag = myCategories.SelectedNode?.Parent != null ? myCategories.SelectedNode.Tag : null;
      var templates = AvailableTemplates();
      myCategories.BeginUpdate();
      myCategories.Nodes.Clear();
      // Added first, so it is Nodes[0], the fallback used when restoring the choice.
      AddCategoryNode("All templates", null, templates);
      foreach (var provider in ScopeCategories())
        AddCategoryNode(provider.CategoryCaption, provider, templates.Where(template => template.ScopePoints.Any(provider.HavePresentation)));
      myCategories.EndUpdate();
      var root = myCategories.Nodes.Cast<TreeNode>().FirstOrDefault(node => node.Tag == chosenProvider) ?? myCategories.Nodes[0];
      // Equals copes with a null chosen tag: child tags are never null, so nothing matches and the
      // root is chosen.
      myCategories.SelectedNode = root.Nodes.Cast<TreeNode>().FirstOrDefault(node => Equals(node.Tag, chosenTag)) ?? root;
      FillTemplates();
    }

    private void AddCategoryNode(string caption, IScopeCategoryUIProvider provider, IEnumerable<Template> templates)
    {
      var node = myCategories.Nodes.Add(caption);
      node.Tag = provider;
      // Each tag appears once per root, sorted, whatever number of templates carry it.
      foreach (var tag in templates.SelectMany(template => template.Categories).Distinct().OrderBy(tag => tag))
        node.Nodes.Add(tag).Tag = tag;
      node.Expand();
    }

    private void FillTemplates()
    {
      var filter = GetCurrentFilter();
      var templates = AvailableTemplates()
        .Where(template => filter.ScopeCategoryUIProvider == null || template.ScopePoints.Any(filter.ScopeCategoryUIProvider.HavePresentation))
        .Where(template => filter.Tag == null || template.Categories.Contains(filter.Tag))
        .ToList();
      myTemplates.BeginUpdate();
      myTemplates.Items.Clear();
      for (var index = 0; index < templates.Count; index++)
      {
        // The Template sits in Tag; SelectedTemplates reads it back from there.
        var item = new ListViewItem(new[] { templates[index].Shortcut, templates[index].Description }) { Tag = templates[index] };
        // Index 0 gives "1", 8 gives "9", 9 gives "A", 34 gives "Z", 35 and later give an empty
        // key.
        if (myParams.ShowMnemonics) item.SubItems.Add(Mnemonic(index));
        myTemplates.Items.Add(item);
      }
      myTemplates.EndUpdate();
      FillQuickList(filter);
      // The list was just rebuilt, so listeners learn the selection after the refill.
      mySelectedTemplateChanged.Fire(GetSelectedTemplate());
    }

    /// <summary>1 to 9, then A to Z; none after those.</summary>
    private static string Mnemonic(int index) =>
      index < 9 ? (index + 1).ToString() : index < 9 + 26 ? ((char) ('A' + index - 9)).ToString() : "";

    private void FillQuickList(TemplatesFilter filter)
    {
      // Cleared first, so it is empty when the quick list is off, no category is chosen or there
      // is no store.
      myQuickList.Items.Clear();
      if (!myParams.UseQuicklist || filter.ScopeCategoryUIProvider == null || filter.BoundSettingsStore == null) return;
      var quickList = StoredTemplatesProvider.Instance.LoadQuickList(filter.BoundSettingsStore, filter.ScopeCategoryUIProvider.MainPoint.QuickListUID);
      if (quickList == null) return;
      foreach (var reference in quickList.TemplateReferences)
      {
        var template = StoredTemplatesProvider.Instance.GetTemplate(filter.BoundSettingsStore, reference.UID);
        // Falls back to the UID when the template is not in the store; Tag holds the UID that
        // GetCurrentFilter casts back to a Guid.
        myQuickList.Items.Add(new ListViewItem(template?.ToString() ?? reference.UID.ToString()) { Tag = reference.UID });
      }
    }

    private void StartDrag()
    {
      // Cleared so a cancel from an earlier drag does not block this one.
      myDragCancelled = false;
      var uids = SelectedTemplates().Select(template => template.UID).ToArray();
      // With nothing selected no drag starts.
      if (uids.Length > 0) myTemplates.DoDragDrop(uids, DragDropEffects.Move);
    }

    private void Drop(DragEventArgs args)
    {
      if (myDragCancelled) return;
      // Drop coordinates are in screen space, so they are turned into tree coordinates before
      // looking up the node.
      var node = myCategories.GetNodeAt(myCategories.PointToClient(new System.Drawing.Point(args.X, args.Y)));
      // Roots (no parent) and empty space are not tags, so a drop there changes nothing.
      if (node?.Parent == null || !(args.Data.GetData(typeof(Guid[])) is Guid[] uids)) return;
      TagUids(uids, (string) node.Tag);
    }
  }
}
