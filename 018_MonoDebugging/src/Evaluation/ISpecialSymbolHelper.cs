/*
 * Declares queries over debugger types, fields and locals that separate compiler-generated symbols
 * from user-written ones. These cover closure references, backing fields, temporary locals,
 * generated types and hoisted this. It also recovers readable names. All type parameters are
 * contravariant.
 */
namespace Mono.Debugging.Evaluation
{
  public interface ISpecialSymbolHelper<in TContext, in TDebuggerType, in TDebuggerField, in TDebuggerLocal>
    where TContext : EvaluationContext
  {
    bool IsClosureReferenceField(TDebuggerField field);

    bool IsClosureReferenceLocal(TDebuggerLocal local);

    bool IsCompilerGeneratedBackingField(TDebuggerField field);

    bool IsGeneratedTemporaryLocal(TDebuggerLocal local);

    bool IsGeneratedType(TDebuggerType type);

    bool IsHoistedThisReference(TDebuggerField field);

    string GetNameFromGeneratedType(TDebuggerType type);

    /// <summary>
    /// Returns whether the field holds a hoisted local; localName carries the name out, and unlike
    /// the other queries this one needs the context.
    /// </summary>
    bool GetHoistedLocalFieldName(TDebuggerField field, TContext ctx, out string localName);


    bool IsPublicType(TDebuggerType type);

    string GetTypeName(TDebuggerType type);

    string GetFieldName(TDebuggerField field);

    string GetLocalName(TDebuggerLocal local);
  }
}
