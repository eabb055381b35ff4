/*
 * Gives sequence point types a shared base: subclasses override the virtual position properties,
 * and ToString formats the document path and span.
 */
using Debugger.Common.Utils;

namespace Debugger.Common.ManagedSymbols
{
  public abstract class ManagedSequencePoint : IManagedSequencePoint
  {
    /// <summary>
    /// Nothing in this class assigns these get-only properties, so each returns its default (0,
    /// false or null) unless a subclass overrides it.
    /// </summary>
    public virtual int StartLine { get; }
    public virtual int EndLine { get; }
    public virtual int StartColumn { get; }
    public virtual int EndColumn { get; }
    public virtual int Offset { get; }
    public virtual bool IsHidden { get; }
    public virtual IManagedSymbolDocument Document { get; }

    /// <summary>
    /// Dereferences Document, so formatting throws if a subclass leaves it null.
    /// </summary>
    public override string ToString() =>
      $"(DocumentPath = {Document.Url.ResolveUserPathOrConvertUrl().Path}, OriginUrl = {Document.Url.OriginUrl}, Offset = {Offset}, StartLine = {StartLine}, StartColumn = {StartColumn}, EndLine = {EndLine}, EndColumn = {EndColumn})";
  }
}
