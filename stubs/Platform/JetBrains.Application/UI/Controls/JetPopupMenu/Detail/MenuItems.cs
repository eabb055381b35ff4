// Stand-in for the IDE platform's popup menus (JetBrains.Application.UI.Controls.JetPopupMenu.Detail: items, their
// descriptors and styles, the describe event, item filters and the fixed-size viewport). Plain: data objects keep
// what they are given; a viewport filter keeps the size and the item it shows past it.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;

namespace JetBrains.Application.UI.Controls.JetPopupMenu.Detail
{
  [Flags]
  public enum MenuItemStyle
  {
    None = 0,
    Enabled = 1,
    DontDeactivateOnClick = 2,
  }

  public class MenuItemDescriptor
  {
    public MenuItemDescriptor(object key)
    {
      Key = key;
    }

    public object Key { get; }
    public RichText Text { get; set; }
    public RichText ShortcutText { get; set; }
    public IconId Icon { get; set; }
    public MenuItemStyle Style { get; set; }
  }

  public class JetPopupMenuItem
  {
    public JetPopupMenuItem(object key, MenuItemDescriptor descriptor)
    {
      Key = key;
      Tag = key;
      Descriptor = descriptor;
    }

    /// <summary>An item that looks as the simple item says.</summary>
    public JetPopupMenuItem(object key, SimpleMenuItem item)
      : this(key, new MenuItemDescriptor(key) {Text = item?.Text, Icon = item?.Icon as IconId})
    {
    }

    public object Key { get; }

    /// <summary>What the item stands for: its key, unless set otherwise.</summary>
    public object Tag { get; set; }
    public MenuItemDescriptor Descriptor { get; }
  }

  /// <summary>Asks the menu's owner to describe the item of the key.</summary>
  public class DescribeItemEventArgs
  {
    public DescribeItemEventArgs(object key)
    {
      Key = key;
      Descriptor = new MenuItemDescriptor(key);
    }

    public object Key { get; }
    public MenuItemDescriptor Descriptor { get; }
  }

  /// <summary>Changes which of a menu's items are shown.</summary>
  public interface IMenuItemsFilter
  {
    IList<object> Filter(IList<object> keys);
  }

  public static class FixedSizeViewport
  {
    /// <summary>Shows at most the given number of items, then the given item.</summary>
    public static IMenuItemsFilter CreateFilter(Lifetime lifetime, int size, JetPopupMenuItem etcItem) => new Viewport(size, etcItem);

    private sealed class Viewport : IMenuItemsFilter
    {
      private readonly int mySize;
      private readonly JetPopupMenuItem myEtcItem;

      public Viewport(int size, JetPopupMenuItem etcItem)
      {
        mySize = size;
        myEtcItem = etcItem;
      }

      public IList<object> Filter(IList<object> keys)
      {
        if (keys.Count <= mySize)
          return keys;
        var shown = new List<object>();
        for (var i = 0; i < mySize; i++)
          shown.Add(keys[i]);
        shown.Add(myEtcItem.Key);
        return shown;
      }
    }
  }

  public class JetPopupMenuDocument
  {
    public MenuItemsContainer ItemsContainer { get; } = new MenuItemsContainer();
  }

  public class MenuItemsContainer
  {
    public IList<IMenuItemsFilter> Filters { get; } = new List<IMenuItemsFilter>();
  }
}
