/*
 * Base WinForms control for a designer surface: BuildSurface runs the InitializeSurface hook
 * first, then calls DisplayControl only when a compile unit is given. The base hooks do nothing,
 * so subclasses supply the behaviour.
 */
using System;
using System.CodeDom;
using System.Windows.Forms;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Views.Controls
{
  public class DesignerUserControl : UserControl
  {
    public void BuildSurface([CanBeNull] CodeCompileUnit designerCompileUnit)
    {
      InitializeSurface();
      if (designerCompileUnit != null)
        DisplayControl(designerCompileUnit);
    }

    protected virtual void InitializeSurface()
    {
    }

    public virtual void DisplayControl([NotNull] CodeCompileUnit designerCompileUnit)
    {
    }

    public virtual void DisplayControl([NotNull] Type rootComponentType)
    {
    }
  }
}
