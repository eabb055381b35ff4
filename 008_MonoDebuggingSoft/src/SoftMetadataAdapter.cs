/*
 * Fills in the metadata adapter's hooks for the soft debugger, where metadata types and runtime
 * types are the same TypeMirror. The current method, its declaring type and the physical this all
 * come from the evaluation context's frame.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Soft.Utils;

namespace Mono.Debugging.Soft
{
    [DebuggerSessionComponent(typeof(SoftDebuggerType))]
    public class SoftMetadataAdapter : MetadataObjectAdapter<SoftEvaluationContext, TypeMirror, Value, TypeMirror,
        MethodMirror, FieldInfoMirror, ParameterInfoMirror, LocalVariable>
    {
        public SoftMetadataAdapter(SoftDebuggerAdaptor adapter,
            IValueReferenceFactory<SoftEvaluationContext, TypeMirror, Value, FieldInfoMirror> valueReferenceFactory,
            ISpecialSymbolHelper<SoftEvaluationContext, TypeMirror, FieldInfoMirror, LocalVariable> specialSymbolHelper,
            ILogger logger) : base(adapter, valueReferenceFactory, specialSymbolHelper, logger)
        {
        }

        protected override MethodMirror GetCurrentMethod(SoftEvaluationContext context)
        {
            return context.Frame.Method;
        }

        protected override TypeMirror GetDeclaringType(MethodMirror method)
        {
            return method.DeclaringType;
        }

        protected override bool IsStatic(MethodMirror method)
        {
            return method.IsStatic;
        }

        protected override Value GetPhysicalThisImpl(SoftEvaluationContext ctx)
        {
            return ctx.Frame.GetThis();
        }

        /// <summary>
        /// Identity, because TypeMirror already serves as the metadata type.
        /// </summary>
        protected override TypeMirror ToMetadataType(SoftEvaluationContext context, TypeMirror type)
        {
            return type;
        }

        protected override IReadOnlyCollection<FieldInfoMirror> GetFields(TypeMirror type)
        {
            return type.GetFields();
        }

        public override string GetInstantiationNameForBaseType(SoftEvaluationContext ctx, TypeMirror type,
            string typeFqnToSearch)
        {
            // Searches the base types and interfaces for one whose type-definition name equals
            // typeFqnToSearch, and returns that type's full name, type arguments included. Returns
            // null when none matches. E.g. a type that implements a generic interface, searched by
            // the interface's definition name, yields the interface name as instantiated for that
            // type.
            var baseTypes = type.GetAllBaseTypesAndInterfacesRecursively(false);
            var baseType = baseTypes.FirstOrDefault(t => t.GetTypeDefinitionFqn() == typeFqnToSearch);
            if (baseType != null)
            {
                return baseType.FullName;
            }

            return null;
        }
    }
}
