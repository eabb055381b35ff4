/*
 * Shows hover tooltips for the diagram canvas in a WPF popup. The popup stays open while the
 * pointer is over it or over an optional extended rectangle. OnShow opens the popup, routes canvas
 * mouse events to pointer tracking, and starts a 100 ms timer whose ticks decide whether to close.
 * ForceClose stops the timer and ends the popup lifetime, and ending that lifetime resets the
 * hover state.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.DataFlow;
using yWorks.Canvas.Geometry;
using yWorks.Canvas.Geometry.Structs;
using yWorks.Canvas.Input;
using yWorks.Canvas.Model;
using yWorks.Support;
using yWorks.Support.Extensions;

namespace JetBrains.Diagramming.Wrapper {
  public class CustomMouseHoverInputMode : MouseHoverInputMode {
    private readonly IUIApplication myUIApplication;
    private PointD myCurrentMousePointD;
    private PointD myToolTipLocation;
    private LifetimeDefinition myCurrentPopupDefinition;
    [CanBeNull] private IRectangle myExtendedSize;
    private Stopwatch myInitialTimer;
    /// <summary>
    /// Grace period in milliseconds after opening, during which the popup is not closed. It drops
    /// to 200 once the first popup lifetime ends.
    /// </summary>
    private int myHoldOnStart = 500;

    private Popup myPopup;
    private DispatcherTimer myTimer;

    public LifetimeDefinition CurrentPopupDefinition {
      set {
        myCurrentPopupDefinition = value;
        IsOurPopupShowing = true;
        // Runs when the popup lifetime ends, including when ForceClose or MyPopup terminates it.
        // It unhooks the tick handler and clears the grace timer and the extended area.
        myCurrentPopupDefinition.Lifetime.AddAction(() => {
          if (myTimer != null) {
            myTimer.Stop();
            myTimer.Tick -= TimerOnTick;
          }
          if (myInitialTimer != null) {
            myInitialTimer.Reset();
          }
          myInitialTimer = null;
          myHoldOnStart = 200;
          myExtendedSize = null;
          IsOurPopupShowing = false;
        });
      }
    }

    public IRectangle CurrentNodeSizeD {
      set { myExtendedSize = value; }
    }

    public int HoldOnStart {
      set { myHoldOnStart = value; }
    }

    public Popup Popup {
      get {
        if (myPopup == null) {
          // The popup is created only once, so MyPopup keeps whichever definition was set at first
          // access, which may be null.
          myPopup = new MyPopup(myCurrentPopupDefinition);
        }
        return myPopup;
      }
    }

    public bool IsOurPopupShowing { get; private set; }

    private void MouseMoved(object sender, Mouse2DEventArgs mouse2DEventArgs) {
      myCurrentMousePointD = mouse2DEventArgs.Location;
    }


    public CustomMouseHoverInputMode([NotNull] IUIApplication uiApplication) {
      if (uiApplication == null) {
        throw new ArgumentNullException("uiApplication");
      }
      myUIApplication = uiApplication;
    }

    protected override void OnShow(PointD location) {
      if( !myUIApplication.IsApplicationActive.Value) {
        return;
      }
      object node = GetToolTipContent(location);
      if (node == null) {
        return;
      }

      myInitialTimer = new Stopwatch();
      myInitialTimer.Start();
      myToolTipLocation = location;
      
      
      var popupLocation = GetToolTipLocation(location);

      Popup.PlacementTarget = Canvas;
      Popup.PlacementRectangle = new Rect(popupLocation.X, popupLocation.Y, 4, 4);

      Popup.StaysOpen = true;
      Popup.IsOpen = true;
      // The timer is reused across popups. When reused it is re-enabled here; on first creation,
      // Start below starts it.
      if (myTimer == null) {
        myTimer = new DispatcherTimer() {Interval = TimeSpan.FromMilliseconds(100)};
      } else {
        myTimer.IsEnabled = true;
      }
      // All these canvas mouse events feed MouseMoved, so each tick checks against the latest
      // pointer position.
      Canvas.Mouse2DMoved += MouseMoved;
      Canvas.Mouse2DExited += MouseMoved;
      Canvas.Mouse2DClicked += MouseMoved;
      Canvas.Mouse2DDragged += MouseMoved;
      Canvas.Mouse2DPressed += MouseMoved;
      Canvas.Mouse2DReleased += MouseMoved;
      Canvas.Mouse2DLostCapture += MouseMoved;

      Canvas.LostMouseCapture += Canvas_LostFocus;

      myTimer.Tick += TimerOnTick;
      myTimer.Start();
      Popup.MouseLeave += PopupOnMouseLeave;
    }

    private void Canvas_LostFocus(object sender, RoutedEventArgs e)
    {
      myUIApplication.ShellLocks.QueueAt(
        EternalLifetime.Instance,
        "ForceClosePopup",
        TimeSpan.FromMilliseconds(100),
        () => ForceClose());
    }

    private void TimerOnTick(object sender, EventArgs eventArgs) {
      Popup.IsOpen = true;
      Popup.StaysOpen = true;
      // A pointer at exactly (0,0) is treated as not yet tracked, so nothing closes until a mouse
      // event has arrived.
      if (myCurrentMousePointD.X == 0d && myCurrentMousePointD.Y == 0d) {
        return;
      }
      // Example: with myHoldOnStart at 500, ticks up to 500 ms return here, and the first tick
      // after 500 ms may close.
      if (myInitialTimer != null && myInitialTimer.Elapsed <= TimeSpan.FromMilliseconds(myHoldOnStart)) {
        return;
      }
      // Closing needs the pointer to be outside the tooltip rectangle and also outside the
      // extended area, if one is set.
      if (SureNotInPopup()) {
        if (myExtendedSize == null || !myExtendedSize.Contains(myCurrentMousePointD)) {
          ForceClose();
        }
      }
    }

    private void PopupOnMouseLeave(object sender, MouseEventArgs mouseEventArgs) {
      if (myExtendedSize != null && myExtendedSize.Contains(myCurrentMousePointD)) {
        return;
      }
      ForceClose();
    }

    protected override void OnHide() {
      if (myCurrentPopupDefinition == null || myCurrentPopupDefinition.IsTerminated) {
        return;
      }
      if (myInitialTimer != null && myInitialTimer.Elapsed <= TimeSpan.FromMilliseconds(myHoldOnStart)) {
        return;
      }

      if (myExtendedSize != null && myExtendedSize.Contains(myCurrentMousePointD)) {
        return;
      }
      // Closes when the pointer is surely outside the tooltip, or when the timer is missing or
      // disabled and so cannot close the popup later.
      if (SureNotInPopup() || myTimer == null || !myTimer.IsEnabled) {
        ForceClose();
      }
    }

    private void ForceClose() {
      if (myTimer != null) {
        myTimer.Tick -= TimerOnTick;
        myTimer.Stop();
      }
      Popup.IsOpen = false;
      if (myCurrentPopupDefinition != null) {
        myCurrentPopupDefinition.Terminate();
      }
    }

    /// <summary>
    /// Returns false whenever the check cannot be made (popup closed, or content not a
    /// FrameworkElement), so doubt keeps the popup open. The rectangle is the tooltip location plus
    /// the content's DesiredSize.
    /// </summary>
    private bool SureNotInPopup() {
      if (!Popup.IsOpen) {
        return false;
      }
      var childBlock = Popup.Child as FrameworkElement;
      if (childBlock == null) {
        return false;
      }
      var toolTipRectangle = new Rectangle(myToolTipLocation, new SizeD(childBlock.DesiredSize.Width, childBlock.DesiredSize.Height));
      return !toolTipRectangle.Contains(myCurrentMousePointD);
    }
  }
  /// <summary>
  /// A popup that terminates the given lifetime on closing, unless it is already terminated, so the
  /// lifetime's cleanup also runs when the popup closes.
  /// </summary>
  internal class MyPopup : Popup {
    private readonly LifetimeDefinition myLifetimeDefinition;

    public MyPopup(LifetimeDefinition lifetimeDefinition) {
      myLifetimeDefinition = lifetimeDefinition;
      Margin = new Thickness(0d, 0d, 0d, 0d);
      AllowsTransparency = false;
      AllowDrop = false;
    }

    protected override void OnClosed(EventArgs e) {
      base.OnClosed(e);
      if (myLifetimeDefinition != null && !myLifetimeDefinition.IsTerminated) {
        myLifetimeDefinition.Terminate();
      }
    }
  }
}
