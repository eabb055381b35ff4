// Stand-in for DevExpress XtraEditors (DevExpress.XtraEditors): a container split in two panels with a movable
// splitter, and its panels, which may show a caption drawn by their group painter.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
  public class SplitContainerControl : Control
  {
    private readonly SplitContainer mySplit = new SplitContainer {Dock = DockStyle.Fill};
    private SplitGroupPanel myPanel1, myPanel2;

    public SplitContainerControl()
    {
      Controls.Add(mySplit);
      mySplit.SplitterMoved += (sender, args) => OnSplitterPositionChanged();
    }

    /// <summary>The panels are made on first use, so a derived container's <see cref="CreatePanel"/> makes them.</summary>
    public SplitGroupPanel Panel1 => myPanel1 ?? (myPanel1 = AddPanel(mySplit.Panel1));
    public SplitGroupPanel Panel2 => myPanel2 ?? (myPanel2 = AddPanel(mySplit.Panel2));

    private SplitGroupPanel AddPanel(Control host)
    {
      var panel = CreatePanel();
      panel.Dock = DockStyle.Fill;
      host.Controls.Add(panel);
      return panel;
    }

    protected virtual SplitGroupPanel CreatePanel() => new SplitGroupPanel(this);

    public bool Horizontal
    {
      get => mySplit.Orientation == Orientation.Vertical;
      set => mySplit.Orientation = value ? Orientation.Vertical : Orientation.Horizontal;
    }

    public int SplitterPosition
    {
      get => mySplit.SplitterDistance;
      set { mySplit.SplitterDistance = value; OnSplitterPositionChanged(); }
    }

    /// <summary>
    /// FixedPanel and PanelVisibility are only kept in this stub and never reach the inner
    /// SplitContainer, so both panels always show and both resize with the control. In DevExpress,
    /// PanelVisibility hides a panel and the fixed panel keeps its size.
    /// </summary>
    public SplitFixedPanel FixedPanel { get; set; } = SplitFixedPanel.Panel1;
    public SplitPanelVisibility PanelVisibility { get; set; } = SplitPanelVisibility.Both;
    public BorderStyles BorderStyle { get; set; }

    public event EventHandler SplitterPositionChanged;

    protected virtual void OnSplitterPositionChanged() => SplitterPositionChanged?.Invoke(this, EventArgs.Empty);
  }

  public enum SplitFixedPanel { None, Panel1, Panel2 }
  public enum SplitPanelVisibility { Both, Panel1, Panel2 }

  public class SplitGroupPanel : Panel, IPanelControlOwner
  {
    private GroupObjectPainter myPainter;

    public SplitGroupPanel(SplitContainerControl owner) { Owner = owner; }

    public SplitContainerControl Owner { get; }
    public new BorderStyles BorderStyle { get; set; }
    public bool ShowCaption { get; set; }
    public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();

    /// <summary>The smallest size the splitter leaves the panel. Plain: kept, not enforced.</summary>
    public int MinSize { get; set; }

    /// <summary>Where the caption is drawn. Plain: kept; the painter draws it at the top.</summary>
    public Locations CaptionLocation { get; set; } = Locations.Default;

    protected virtual bool CanShowCaption => ShowCaption && !string.IsNullOrEmpty(Text);
    protected virtual GroupObjectPainter CreatePainter() => new GroupObjectPainter(this);
    protected GroupObjectPainter Painter => myPainter ?? (myPainter = CreatePainter());

    /// <summary>Lays out and draws the caption again.</summary>
    protected virtual void OnChanged()
    {
      PerformLayout();
      Invalidate();
    }

    private GroupObjectInfoArgs CreateInfo(Graphics graphics)
    {
      var info = new GroupObjectInfoArgs {Appearance = AppearanceCaption, Caption = Text, Cache = new GraphicsCache(graphics), Bounds = ClientRectangle};
      var height = CanShowCaption ? Painter.GetCaptionHeight(info) : 0;
      info.CaptionBounds = height > 0 ? new Rectangle(0, 0, ClientSize.Width, height) : Rectangle.Empty;
      return info;
    }

    public override Rectangle DisplayRectangle
    {
      get
      {
        var bounds = base.DisplayRectangle;
        if (!CanShowCaption || !IsHandleCreated) return bounds;
        using (var graphics = CreateGraphics())
        {
          var caption = CreateInfo(graphics).CaptionBounds.Height;
          return new Rectangle(bounds.X, bounds.Y + caption, bounds.Width, Math.Max(0, bounds.Height - caption));
        }
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      if (CanShowCaption) ObjectPainter.DrawObject(new GraphicsCache(e.Graphics), Painter, CreateInfo(e.Graphics));
    }
  }
}
