using JetBrains.Annotations;
using JetBrains.Util;

using System;

namespace Mono.Debugging.Evaluation.Metadata
{
    /// <summary>
    /// Provides an abstraction for translating between debuggee type representation (i.e. <see cref="Symbols.Debugger.Interfaces.ITypeMirrorCore"/>) and debuggee metadata representation (i.e. <see cref="Symbols.Common.Interfaces.ITypeMetadata"/>).
    ///
    /// Type <typeparamref name="TContext"/> represennts current evaluation context type <see cref="EvaluationContext"/>.
    ///
    /// Type <typeparam name="TType"/> represents class that implements reflection information of debuggee type. It uses <see cref="Symbols.Debugger.Interfaces.ITypeMirrorCore"/> instance as delegate.
    ///
    /// Type <typeparam name="TMetaType"/> represents class that implements ECMA 335 metadata information of debuggee type. It uses <see cref="Symbols.Common.Interfaces.ITypeMetadata"/> instance as delegate.
    /// </summary>
    public interface IDebuggerMetadataBinder<in TContext, TType, TMetaType> where TContext : EvaluationContext where TMetaType : class
    {
        /// <summary>
        /// Returns a corresponding instance of <typeparamref name="TMetaType"/> for <paramref name="type"/>.
        ///
        /// <paramref name="type"/> must be of a supported type.
        ///
        /// <paramref name="type"/> may not be recognized by the runtime or debugger, aka may not yet be loaded, what implies <c>null</c> is returned.
        ///
        /// The latter meaning that <paramref name="type"/> is considered by debugger as a raw <see cref="Symbols.Debugger.Interfaces.IObjectTypeMirror"/>,
        /// and no function under <see cref="IDebuggerMetadataBinder{TContext,TDebuggerType,TDebuggerMetaType}"/> can operate on it, because it's not recognized by the runtime.
        ///
        /// It must be ensured that specified <paramref name="type"/> is of supported set of types provided by <see cref="Mono.Debugging.Backend.IDebuggerSessionBackend"/> and <see cref="Mono.Debugging.Backend.IDebuggeeAdapterBackend"/>
        /// and commands that produce these types with specified <paramref name="context"/>.
        /// </summary>
        /// <param name="context">
        /// Current evaluation context.
        /// </param>
        /// <param name="type">
        /// Instance to translate to a <typeparamref name="TMetaType"/>-presentation.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// Thrown if specified <paramref name="context"/> doesn't instantiate
        /// <see cref="ContextExtensions.AppDomain"/> property.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Thrown if specified <paramref name="type"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown if <paramref name="type"/> is not supported or is not recognized by the runtime and thus cannot be translated to a <typeparamref name="TMetaType"/> instance.
        /// </exception>
        [CanBeNull]
        TMetaType ToMetadataType(TContext context, TType type);

        /// <summary>
        /// Returns translates native <paramref name="metadataType"/> to a corresponding instance of <typeparamref name="TType"/>.
        ///
        /// <paramref name="metadataType"/> must be of a supported type.
        ///
        /// It must be ensured that specified <paramref name="metadataType"/> is of supported set of types provided by <see cref="Mono.Debugging.Backend.IDebuggerSessionBackend"/> and <see cref="Mono.Debugging.Backend.IDebuggeeAdapterBackend"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// Thrown if specified <paramref name="context"/> is <c>null</c> or
        /// <paramref name="metadataType"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown if <paramref name="context"/> doesn't instantiate <see cref="ContextExtensions.AppDomain"/> property.
        /// </exception>
        [NotNull]
        TType ToDebuggerType(TContext context, TMetaType metadataType);
    }
}
