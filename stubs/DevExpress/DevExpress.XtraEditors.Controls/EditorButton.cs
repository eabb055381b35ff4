// Stand-in for DevExpress XtraEditors controls (DevExpress.XtraEditors.Controls): editor buttons, border and check
// styles and the combo box's item list.
using System.Collections;
using System.Collections.Generic;

namespace DevExpress.XtraEditors.Controls
{
  public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }

  public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

  public enum CheckStyles { Standard, Radio, Style1, Style2, Style3, Style4, Style5, Style6, UserDefined }

  public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, OK, Plus, Minus, Undo, Redo, Delete, Ellipsis, Combo, DropDown, Search, Clear }

  public class EditorButton
  {
    public EditorButton(ButtonPredefines kind) { Kind = kind; }
    public ButtonPredefines Kind { get; set; }
  }

  /// <summary>
  /// Adding, adding a range or clearing raises no CollectionChanged event in this stub, unlike
  /// DevExpress.
  /// </summary>
  public class EditorButtonCollection : IEnumerable
  {
    private readonly List<EditorButton> myButtons = new List<EditorButton>();
    public int Count => myButtons.Count;
    public EditorButton this[int index] => myButtons[index];
    public void Add(EditorButton button) => myButtons.Add(button);
    public void AddRange(EditorButton[] buttons) => myButtons.AddRange(buttons);
    public void Clear() => myButtons.Clear();
    public IEnumerator GetEnumerator() => myButtons.GetEnumerator();
  }

  /// <summary>
  /// This collection raises no CollectionChanged event either, unlike DevExpress's.
  /// </summary>
  public class ComboBoxItemCollection : IEnumerable
  {
    private readonly ArrayList myItems = new ArrayList();
    public int Count => myItems.Count;
    public object this[int index] => myItems[index];
    public int Add(object item) => myItems.Add(item);
    public void AddRange(object[] items) => myItems.AddRange(items);
    public void Clear() => myItems.Clear();
    public bool Contains(object item) => myItems.Contains(item);
    public int IndexOf(object item) => myItems.IndexOf(item);
    public IEnumerator GetEnumerator() => myItems.GetEnumerator();
  }
}
