using System;
using System.Windows.Controls;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;

namespace JetBrains.Psi.Features.UIInteractive.Core.LiveTemplates.Scope
{
  /// <summary>
  /// Base of the WPF editors of a template scope point's options. A subclass builds a new point from its controls and
  /// hands it on with <see cref="InvokeNewScopePoint"/>, which raises <see cref="NewScopePoint"/>; the host calls
  /// <see cref="Done"/> when the user has finished editing.
  /// </summary>
  public class ScopeOptionsUIBase : UserControl, IScopeOptionsUIBase
  {
    public event Action<ITemplateScopePoint> NewScopePoint;

    /// <summary>
    /// Called when editing ends; a subclass sends its final point here. The base sends nothing.
    /// </summary>
    public virtual void Done()
    {
    }

    protected void InvokeNewScopePoint(ITemplateScopePoint point)
    {
      NewScopePoint?.Invoke(point);
    }
  }
}
