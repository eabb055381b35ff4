/*
 * Names the two layout choices, hierarchic or component, as enum values.
 */
namespace JetBrains.ReSharper.Features.Diagramming.Types.UI
{
  public enum Layouting { Hierarchic, Component }
}
