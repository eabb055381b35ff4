// Stand-in for DevExpress Utils drawing (DevExpress.Utils.Drawing): a graphics cache, object painters with their
// info arguments, the group (caption panel) painter and the check-box painter. Painting is plain GDI+.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils.Drawing
{
  public class GraphicsCache : IDisposable
  {
    public GraphicsCache(Graphics graphics) { Graphics = graphics; }
    public GraphicsCache(PaintEventArgs e) : this(e.Graphics) { }
    public Graphics Graphics { get; }
    public void FillRectangle(Brush brush, Rectangle bounds) => Graphics.FillRectangle(brush, bounds);
    public void Dispose() { }
  }

  public enum ObjectState { Normal = 0, Hot = 1, Pressed = 2, Disabled = 4, Selected = 8 }

  public class ObjectInfoArgs
  {
    public Rectangle Bounds { get; set; }
    public GraphicsCache Cache { get; set; }
    public Graphics Graphics => Cache?.Graphics;
    public ObjectState State { get; set; }
  }

  public class StyleObjectInfoArgs : ObjectInfoArgs
  {
    public StyleObjectInfoArgs() : this(new AppearanceObject()) { }
    public StyleObjectInfoArgs(AppearanceObject appearance) { Appearance = appearance; }
    public AppearanceObject Appearance { get; set; }
  }

  public class ObjectPainter
  {
    public virtual Rectangle CalcObjectMinBounds(ObjectInfoArgs e) => new Rectangle(e.Bounds.Location, new Size(13, 13));
    public virtual void DrawObject(ObjectInfoArgs e) { }

    public static Rectangle CalcObjectMinBounds(Graphics g, ObjectPainter painter, ObjectInfoArgs e)
    {
      e.Cache = new GraphicsCache(g);
      return painter.CalcObjectMinBounds(e);
    }

    public static void DrawObject(GraphicsCache cache, ObjectPainter painter, ObjectInfoArgs e)
    {
      e.Cache = cache;
      painter.DrawObject(e);
    }
  }

  public class CheckObjectInfoArgs : StyleObjectInfoArgs
  {
    public CheckObjectInfoArgs(AppearanceObject appearance) : base(appearance) { }
    public CheckState CheckState { get; set; }
    public DevExpress.XtraEditors.Controls.CheckStyles CheckStyle { get; set; }
    public Rectangle GlyphRect { get; set; }
    public string Caption { get; set; }
  }

  public class CheckObjectPainter : ObjectPainter
  {
    public override void DrawObject(ObjectInfoArgs e)
    {
      var info = (CheckObjectInfoArgs) e;
      var glyph = info.GlyphRect.IsEmpty ? new Rectangle(e.Bounds.Location, new Size(13, 13)) : info.GlyphRect;
      var state = info.CheckState == CheckState.Checked ? ButtonState.Checked : ButtonState.Normal;
      if (info.CheckState == CheckState.Indeterminate) ControlPaint.DrawMixedCheckBox(e.Graphics, glyph, ButtonState.Checked);
      else ControlPaint.DrawCheckBox(e.Graphics, glyph, state | ButtonState.Flat);
    }
  }

  public class WindowsXPCheckObjectPainter : CheckObjectPainter { }

  public class GroupObjectInfoArgs : StyleObjectInfoArgs
  {
    public Rectangle CaptionBounds { get; set; }
    public string Caption { get; set; }
  }

  /// <summary>Paints a panel with a caption strip: the caption's height comes from <see cref="CalcCaptionContentHeight"/>.</summary>
  public class GroupObjectPainter : ObjectPainter
  {
    public GroupObjectPainter(IPanelControlOwner owner) { Owner = owner; }
    public IPanelControlOwner Owner { get; }

    protected virtual int CalcCaptionContentHeight(GroupObjectInfoArgs info) => (int) Math.Ceiling(info.Appearance.GetFont().GetHeight());

    protected virtual void DrawCaption(GroupObjectInfoArgs info)
    {
      info.Appearance.DrawString(info.Cache, info.Caption, info.CaptionBounds);
    }

    public int GetCaptionHeight(GroupObjectInfoArgs info) => CalcCaptionContentHeight(info);

    /// <summary>
    /// Paints only the caption text, and only when CaptionBounds is set. No panel background,
    /// border or caption strip is drawn here, unlike the DevExpress group painter, which draws the
    /// panel frame as well.
    /// </summary>
    public override void DrawObject(ObjectInfoArgs e)
    {
      var info = (GroupObjectInfoArgs) e;
      if (!info.CaptionBounds.IsEmpty) DrawCaption(info);
    }
  }

  /// <summary>The control a group painter works for.</summary>
  public interface IPanelControlOwner { }
}
