// Stand-in for the IDE platform's cross-framework control (JetBrains.Application.UI.UIAutomation.EitherControl): the
// content of a view, a control of either UI framework (or a view model whose view the platform makes). It converts to a
// WinForms control and to a WPF element. Plain: a WinForms control passes as itself; any other content is held by a
// plain WinForms placeholder (where the platform would host it), and only a WPF element passes as a WPF element.
using System;
using System.Windows.Forms;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.UIAutomation
{
  public class EitherControl : IDisposable
  {
    private Control myPlaceholder;

    public EitherControl(object control) { Element = control; }

    /// <summary>A control disposed when the lifetime ends.</summary>
    public EitherControl(Lifetime lifetime, object control) : this(control) { BindToLifetime(lifetime); }

    /// <summary>The control of either framework (or the view model), as held.</summary>
    public object Element { get; }

    public bool IsWinForms => Element is Control;

    /// <summary>The WinForms control, or the placeholder that holds content of the other framework.</summary>
    public Control Control => Element as Control ?? (myPlaceholder ?? (myPlaceholder = new Control { Tag = Element }));

    public bool IsDisposed { get; private set; }

    public EitherControl BindToLifetime(Lifetime lifetime)
    {
      lifetime.OnTermination(Dispose);
      return this;
    }

    public void Dispose()
    {
      if (IsDisposed) return;
      IsDisposed = true;
      (Element as IDisposable)?.Dispose();
      myPlaceholder?.Dispose();
    }

    public static implicit operator EitherControl(Control control) => control == null ? null : new EitherControl(control);

    public static implicit operator Control(EitherControl control) => control?.Control;

    public static implicit operator System.Windows.UIElement(EitherControl control) => control?.Element as System.Windows.UIElement;
  }
}
