/*
 * Implements the designer's IToolboxService with in-memory state: a selected item, a list of
 * category and item pairs, and a map from data format to creator callback. SetSelectedItem turns a
 * type name into a ToolboxItem through the JetTypeResolutionService from the provider. The
 * designer then reads the selection, sets the cross cursor through SetCursor and clears the
 * selection with SelectedToolboxItemUsed once the component exists. Every IDesignerHost overload
 * ignores the host, so all hosts share one state. Serialized items travel as WinForms DataObjects,
 * which DeserializeToolboxItem unpacks directly or through a registered creator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Loading;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services
{
  /// <summary>
  /// The toolbox is the IDE's: it sends the item the user selected there (an assembly-qualified type name), and
  /// the next click on the surface creates that component.
  /// </summary>
  public class JetToolboxService : IToolboxService
  {
    /// <summary>
    /// Used as the initial SelectedCategory, as the category of items added without one, and as the
    /// only name CategoryNames reports while no item exists.
    /// </summary>
    private const string DefaultCategory = "General";

    [NotNull] private readonly IServiceProvider myProvider;
    [NotNull] private readonly List<KeyValuePair<string, ToolboxItem>> myItems = new List<KeyValuePair<string, ToolboxItem>>();
    [NotNull] private readonly Dictionary<string, ToolboxItemCreatorCallback> myCreators = new Dictionary<string, ToolboxItemCreatorCallback>();
    [CanBeNull] private ToolboxItem mySelectedItem;

    public JetToolboxService([NotNull] IServiceProvider provider)
    {
      myProvider = provider;
    }

    /// <summary>
    /// Selects the item of the given type; an empty name or a type that can't be resolved clears the selection.
    /// </summary>
    public void SetSelectedItem([CanBeNull] string typeName)
    {
      // A missing resolution service and an unknown type both yield null here, since the false
      // argument asks GetType not to throw. A null type clears the selection below.
      var type = string.IsNullOrEmpty(typeName) ? null : myProvider.GetService<JetTypeResolutionService>()?.GetType(typeName, false);
      SetSelectedToolboxItem(type != null ? new ToolboxItem(type) : null);
    }

    public ToolboxItem GetSelectedToolboxItem() => mySelectedItem;
    public ToolboxItem GetSelectedToolboxItem(IDesignerHost host) => mySelectedItem;
    public void SetSelectedToolboxItem(ToolboxItem toolboxItem) => mySelectedItem = toolboxItem;
    /// <summary>
    /// Clearing the selection after use makes one selection create one component; the user must
    /// pick the item again to place another.
    /// </summary>
    public void SelectedToolboxItemUsed() => mySelectedItem = null;

    public bool SetCursor()
    {
      if (mySelectedItem == null)
        return false;
      Cursor.Current = Cursors.Cross;
      return true;
    }

    public CategoryNameCollection CategoryNames =>
      new CategoryNameCollection(myItems.Select(pair => pair.Key).DefaultIfEmpty(DefaultCategory).Distinct().ToArray());

    public string SelectedCategory { get; set; } = DefaultCategory;

    public void AddToolboxItem(ToolboxItem toolboxItem) => AddToolboxItem(toolboxItem, DefaultCategory);
    /// <summary>
    /// The store is a list, not a set, so adding the same item twice keeps two entries and the item
    /// then appears twice in GetToolboxItems.
    /// </summary>
    public void AddToolboxItem(ToolboxItem toolboxItem, string category) => myItems.Add(new KeyValuePair<string, ToolboxItem>(category, toolboxItem));
    public void AddLinkedToolboxItem(ToolboxItem toolboxItem, IDesignerHost host) => AddToolboxItem(toolboxItem);
    public void AddLinkedToolboxItem(ToolboxItem toolboxItem, string category, IDesignerHost host) => AddToolboxItem(toolboxItem, category);
    /// <summary>
    /// Removes every pair whose item is == the given one, in any category.
    /// </summary>
    public void RemoveToolboxItem(ToolboxItem toolboxItem) => myItems.RemoveAll(pair => pair.Value == toolboxItem);
    public void RemoveToolboxItem(ToolboxItem toolboxItem, string category) => myItems.RemoveAll(pair => pair.Key == category && pair.Value == toolboxItem);

    public ToolboxItemCollection GetToolboxItems() => new ToolboxItemCollection(myItems.Select(pair => pair.Value).ToArray());
    public ToolboxItemCollection GetToolboxItems(IDesignerHost host) => GetToolboxItems();
    public ToolboxItemCollection GetToolboxItems(string category) =>
      new ToolboxItemCollection(myItems.Where(pair => pair.Key == category).Select(pair => pair.Value).ToArray());
    public ToolboxItemCollection GetToolboxItems(string category, IDesignerHost host) => GetToolboxItems(category);

    /// <summary>
    /// The indexer replaces any creator already registered for this format.
    /// </summary>
    public void AddCreator(ToolboxItemCreatorCallback creator, string format) => myCreators[format] = creator;
    public void AddCreator(ToolboxItemCreatorCallback creator, string format, IDesignerHost host) => AddCreator(creator, format);
    public void RemoveCreator(string format) => myCreators.Remove(format);
    public void RemoveCreator(string format, IDesignerHost host) => RemoveCreator(format);

    public object SerializeToolboxItem(ToolboxItem toolboxItem) => new DataObject(toolboxItem);

    /// <summary>
    /// A data object holding a toolbox item, or one whose format has a creator.
    /// </summary>
    public ToolboxItem DeserializeToolboxItem(object serializedObject) => DeserializeToolboxItem(serializedObject, null);

    public ToolboxItem DeserializeToolboxItem(object serializedObject, IDesignerHost host)
    {
      if (!(serializedObject is IDataObject dataObject))
        return serializedObject as ToolboxItem;
      // A ToolboxItem stored directly in the data object, as SerializeToolboxItem stores it, takes
      // precedence over any creator.
      if (dataObject.GetData(typeof(ToolboxItem)) is ToolboxItem item)
        return item;
      // Otherwise the first creator whose format is present builds the item; with several matches,
      // the dictionary's enumeration order decides which one runs.
      foreach (var creator in myCreators)
        if (dataObject.GetDataPresent(creator.Key))
          return creator.Value(dataObject, creator.Key);
      return null;
    }

    public bool IsToolboxItem(object serializedObject) => DeserializeToolboxItem(serializedObject) != null;
    public bool IsToolboxItem(object serializedObject, IDesignerHost host) => DeserializeToolboxItem(serializedObject, host) != null;
    public bool IsSupported(object serializedObject, IDesignerHost host) => IsToolboxItem(serializedObject, host);
    public bool IsSupported(object serializedObject, ICollection filterAttributes) => IsToolboxItem(serializedObject);

    public void Refresh()
    {
    }
  }
}
