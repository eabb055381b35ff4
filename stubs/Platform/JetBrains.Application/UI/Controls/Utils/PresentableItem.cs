// Stand-in for the IDE platform's presentable items (JetBrains.Application.UI.Controls.Utils): what a presenter fills
// in for a tree node or a caption — rich text and a row of icons — and a block of them.
using System.Collections;
using System.Collections.Generic;
using JetBrains.UI.Icons;

namespace JetBrains.Application.UI.Controls.Utils
{
  public interface IPresentableItem
  {
    JetBrains.UI.RichText.RichText RichText { get; set; }
    PresentableItemImageCollection Images { get; }
  }

  public class PresentableItem : IPresentableItem
  {
    public PresentableItem() { }
    public PresentableItem(JetBrains.UI.RichText.RichText text) { RichText = text; }

    public PresentableItem(IconId icon, JetBrains.UI.RichText.RichText text) : this(text) { Images.Add(icon); }

    public JetBrains.UI.RichText.RichText RichText { get; set; } = new JetBrains.UI.RichText.RichText();
    public PresentableItemImageCollection Images { get; } = new PresentableItemImageCollection();

    public override string ToString() => RichText.Text;
  }

  /// <summary>Rich text with icons, laid out as a block.</summary>
  public class PresentableItemBlock
  {
    public JetBrains.UI.RichText.RichText RichText { get; set; } = new JetBrains.UI.RichText.RichText();
    public PresentableItemImageCollection Images { get; } = new PresentableItemImageCollection();
  }

  public enum ImagePlacement { ImageBeforeText, ImageAfterText }

  public class PresentableItemImage
  {
    public PresentableItemImage(IconId icon, string toolTipText = null, ImagePlacement placement = ImagePlacement.ImageBeforeText)
    {
      Icon = icon;
      ToolTipText = toolTipText;
      Placement = placement;
    }

    public IconId Icon { get; }
    public string ToolTipText { get; set; }
    public ImagePlacement Placement { get; set; }
  }

  public class PresentableItemImageCollection : IEnumerable<PresentableItemImage>
  {
    private readonly List<PresentableItemImage> myImages = new List<PresentableItemImage>();

    public int Count => myImages.Count;
    public PresentableItemImage this[int index] => myImages[index];
    public void Add(IconId icon) => myImages.Add(new PresentableItemImage(icon));
    public void Add(PresentableItemImage image) => myImages.Add(image);
    public void Clear() => myImages.Clear();

    public IEnumerator<PresentableItemImage> GetEnumerator() => myImages.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
