/*
 * User variable reference for soft debugger values. It is valid only while it holds a value and,
 * if that value is an object, the object has not been collected.
 */
using Mono.Debugger.Soft;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft
{
    public class SoftUserVariableReference : UserVariableReference<SoftEvaluationContext, TypeMirror, Value>
    {
        public SoftUserVariableReference(IObjectValueAdaptor<SoftEvaluationContext, TypeMirror, Value> adapter,
            SoftEvaluationContext ctx, string name, TypeMirror type)
            : base(adapter, ctx, name, type)
        {
        }

        protected override bool IsValid()
        {
            return CurrentValue != null && 
                   !(CurrentValue is ObjectMirror objectMirror && objectMirror.IsCollected);
        }
    }
}
