/*
 * Adapts soft-debugger mirrors to the generic metadata adapter. The current method and the this
 * value come from the evaluation context's stack frame. Fields, declaring types and static-ness
 * are read straight from the mirrors. TypeMirror serves as both the runtime type and the metadata
 * type.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Soft.Utils;

namespace Mono.Debugging.Soft
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftMetadataAdapter : MetadataObjectAdapter<SoftEvaluationContext, TypeMirror, Value, TypeMirror,
    MethodMirror, FieldInfoMirror, ParameterInfoMirror, LocalVariable>
  {
    public SoftMetadataAdapter(
      SoftDebuggerAdaptor adapter,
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
      // The this value of the current frame, taken as is.
      return ctx.Frame.GetThis();
    }

    protected override TypeMirror ToMetadataType(SoftEvaluationContext context, TypeMirror type)
    {
      // Runtime and metadata types are the same TypeMirror here, so no conversion is needed.
      return type;
    }

    protected override IReadOnlyCollection<FieldInfoMirror> GetFields(TypeMirror type)
    {
      return type.GetFields();
    }

    public override string GetInstantiationNameForBaseType(SoftEvaluationContext ctx, TypeMirror type,
      string typeFqnToSearch)
    {
      // Walks base types and interfaces recursively. The FullName of the first one whose
      // type-definition name equals typeFqnToSearch is returned, or null if none matches.
      var baseTypesAndInterfaces = 
        TypeMirrorUtil.GetAllBaseTypesAndInterfacesRecursively(type, false);
      var baseType = baseTypesAndInterfaces.FirstOrDefault(t => TypeMirrorUtil.GetTypeDefinitionFqn(t) == typeFqnToSearch);
      return baseType?.FullName;
    }
  }
}
