using JetBrains.Util;

namespace Mono.Debugging.Evaluation
{
    /// <summary>
    /// Provides an abstraction for dealing with special symobols.
    ///
    /// Implementations of the <see cref="IExpressionEvaluator{TContext,TType,TValue}"/> and
    /// its component for dealing with variables and references should
    /// use methods provided via this class in order to determine whether
    /// a specific field or local variable represents a special symobol.
    /// </summary>
    public interface ISpecialSymbolHelper<in TContext, in TDebuggerType, in TDebuggerField, in TDebuggerLocal> where TContext : EvaluationContext
    {
        /// <summary>
        /// Determines whether a specified <paramref name="field"/> reference
        /// represents a scoped variables.
        /// </summary>
        bool IsClosureReferenceField (TDebuggerField field);

        /// <summary>
        /// Determines whether a specified <paramref name="local"/> reference
        /// represents scoped variables.
        /// </summary>
        bool IsClosureReferenceLocal (TDebuggerLocal local);

        /// <summary>
        /// Determines whether a specified <paramref name="field"/> refernece
        /// represents compiler-generated auto-backing field.
        /// </summary>
        bool IsCompilerGeneratedBackingField(TDebuggerField field);

        /// <summary>
        /// Determines whether a specified <paramref name="local"/> reference
        /// represents compiler-generated temporary variable.
        /// </summary>
        bool IsGeneratedTemporaryLocal (TDebuggerLocal local);

        /// <summary>
        /// Determines whether a specified <paramref name="type"/> reference
        /// represents a compiler-generated type such as asycnhronous and
        /// iterator state machine, or anonymous type.
        /// </summary>
        bool IsGeneratedType(TDebuggerType type);

        /// <summary>
        /// Determines whether a specified <paramref name="field"/> refernece
        /// represents 'this' of the scoped variables.
        /// </summary>
        bool IsHoistedThisReference (TDebuggerField field);

        /// <summary>
        /// Return a string which has discoded name from a compiler-generated <paramref name="type"/>.
        ///
        /// For example, <c>ClassName+ClosureType</c> for anonymous methods.
        /// </summary>
        string GetNameFromGeneratedType (TDebuggerType type);

        /// <summary>
        /// Retruns true if a specified <paramref name="field"/> refernece
        /// represents a hoisted local in the scoped variables.
        /// </summary>
        /// <param name="field">
        /// A field representation for a hoisted local.
        /// </param>
        /// <param name="ctx">
        /// The current evaluation context.
        /// </param>
        /// <param name="localName">
        /// Resulting local name.
        /// </param>
        bool GetHoistedLocalFieldName(TDebuggerField field, TContext ctx, out string localName);

        /// <remarks>
        /// The distinction between public and private types is important
        /// because the type resolution has different rules for public
        /// and private types for example reflection, normally, searches
        /// for non-public types in the same assembly/module/namespace as
        /// the type containing the search whereas for public types it'll
        /// also search other namespaces.
        ///
        /// There are several kinds of artifical types including for example
        /// user-defined types and anonymous methods, iterators, async, and lambda closures:
        /// 
        /// <list type="bullet">
        ///   <item>
        ///     Public and accessable from anywhere in the system, no support code needed;
        ///     <code>
        ///       class Foo
        ///       {
        ///           public class Bar
        ///           {
        ///           }
        ///       }
        ///     </code>
        ///   </item>
        ///   <item>
        ///     Accessable only within the same assembly or from a friend assembly
        ///     <code>
        ///       internal class Foo
        ///       {
        ///       }
        ///       class FooBar
        ///       {
        ///           void M()
        ///           {
        ///               Action a = () => { var foo = new Foo(); }
        ///           }
        ///       }
        ///     </code>
        ///   </item>
        /// </list>
        ///
        /// So this method covers case 2. above
        /// </remarks>
        bool IsPublicType(TDebuggerType type);


        /// <summary>
        /// Plain name of type, without the decoding GetNameFromGeneratedType applies to generated
        /// types.
        /// </summary>
        string GetTypeName(TDebuggerType type);

        /// <summary>
        /// Field name as stored, before GetHoistedLocalFieldName recovers any hoisted local name.
        /// </summary>
        string GetFieldName(TDebuggerField field);

        /// <summary>
        /// Local name as stored; IsGeneratedTemporaryLocal and IsClosureReferenceLocal classify
        /// such locals.
        /// </summary>
        string GetLocalName(TDebuggerLocal local);
    }
}
