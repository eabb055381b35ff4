// Stand-in for the IDE's helpers that build the front end's controls (JetBrains.IDE.UI.Extensions.Validation
// .ValidationStyle): where a control shows its validation error.
namespace JetBrains.IDE.UI.Extensions.Validation
{
  public enum ValidationStyle
  {
    DOCKED_TEXTBOX_BUTTON,
    TOOLTIP
  }
}
