namespace JetBrains.ReSharper.Features.Diagramming.Types.Actions
{
}
