// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope: the base of scope
// points). Plain: a real point lies in every template point of its own kind.
using System;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope
{
  public abstract class TemplateScopePointBase : ITemplateScopePoint
  {
    public Guid UID { get; } = Guid.NewGuid();

    public abstract string PresentableShortName { get; }

    public virtual string QuickListUID => GetType().Name;

    public virtual bool IsSubsetOf(ITemplateScopePoint templatePoint) => templatePoint != null && templatePoint.GetType() == GetType();

    public override string ToString() => PresentableShortName;
  }
}
