/*
 * Backend source behind client object values, addressed by ObjectPath. It pages through children
 * by index and count, and reads and writes values either as ObjectValue and ValuePresentation or
 * as raw IRawValue. It also carries its evaluation context.
 */
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Backend
{
  public interface IObjectValueSource : IDebuggerHierarchicalObject
  {
    ObjectValue[] GetChildren(ObjectPath path, int index, int count, IEvaluationOptions options);
    ValuePresentation SetValue(ObjectPath path, string value, IEvaluationOptions options);
    ObjectValue GetValue(ObjectPath path, IEvaluationOptions options);
    IRawValue GetRawValue (ObjectPath path, IEvaluationOptions options);
    void SetRawValue (ObjectPath path, IRawValue value, IEvaluationOptions options);

    IEvaluationContext Context { get; }
  }
}
