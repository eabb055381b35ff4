// Stand-in for DevExpress XtraEditors repositories (DevExpress.XtraEditors.Repository): the editor settings that a
// tree list cell is edited with (text, combo box, check box) and the list of them a control keeps.
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
  public class RepositoryItem
  {
    public bool ReadOnly { get; set; }
    public bool Enabled { get; set; } = true;
    public bool AllowFocused { get; set; } = true;
    public RepositoryItemStyle Style { get; } = new RepositoryItemStyle();

    /// <summary>
    /// BeginInit and EndInit do nothing in this stub, unlike DevExpress, where property changes
    /// made between them are not applied until EndInit.
    /// </summary>
    public void BeginInit()
    {
    }

    public void EndInit()
    {
    }

    /// <summary>The text a cell shows for a value.</summary>
    public virtual string GetDisplayText(object value) => value?.ToString() ?? "";
  }

  public class RepositoryItemTextEdit : RepositoryItem
  {
    public bool AutoHeight { get; set; } = true;
  }

  public class RepositoryItemButtonEdit : RepositoryItemTextEdit
  {
    public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
    public TextEditStyles TextEditStyle { get; set; }
  }

  public class RepositoryItemComboBox : RepositoryItemButtonEdit
  {
    public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
    public bool ImmediatePopup { get; set; }
    public bool HotTrackDropDownItems { get; set; }
    public bool HotTrackItems { get; set; }
  }

  public class RepositoryItemCheckEdit : RepositoryItem
  {
    public string Caption { get; set; }
    public bool AutoHeight { get; set; } = true;
    /// <summary>
    /// Nothing in this stub raises CheckedChanged, unlike DevExpress, where it fires when a check
    /// editor's state changes.
    /// </summary>
    public event EventHandler CheckedChanged;
  }

  public class RepositoryItemCollection : IEnumerable
  {
    private readonly List<RepositoryItem> myItems = new List<RepositoryItem>();
    public int Count => myItems.Count;
    public RepositoryItem this[int index] => myItems[index];
    public int Add(RepositoryItem item) { myItems.Add(item); return myItems.Count - 1; }
    public void AddRange(RepositoryItem[] items) => myItems.AddRange(items);
    public void Remove(RepositoryItem item) => myItems.Remove(item);
    public bool Contains(RepositoryItem item) => myItems.Contains(item);
    public IEnumerator GetEnumerator() => myItems.GetEnumerator();
  }
}
