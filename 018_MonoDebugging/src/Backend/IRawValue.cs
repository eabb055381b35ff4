/*
 * Raw debuggee values behind evaluation, split by shape: strings, boxed primitives,
 * multi-dimensional arrays, and objects whose methods and members can be used. Each shape has a
 * generic twin typed by the backend value. The twins use new to return IRawValue<TValue>, so a
 * caller can keep concrete backend values without casting.
 */
using Mono.Debugging.Client.DebuggerOptions;

namespace Mono.Debugging.Backend
{
  public interface IRawValue
  {
    bool IsNull { get; }
  }

  public interface IRawValue<out TValue> : IRawValue
  {
    TValue TargetObject { get; }
  }

  public interface IRawValueString : IRawValue
  {
    string Substring (int index, int length);
    string Value { get; }
    int Length { get; }
  }

  public interface IRawValuePrimitive : IRawValue
  {
    System.ValueType Value { get; }
  }

  public interface IRawValueArray : IRawValue
  {
    /// <summary>
    /// Holds one length for each array dimension.
    /// </summary>
    int[] Dimensions { get; }
    
    IRawValue GetValue (int[] index);
    /// <summary>
    /// Reads count elements, starting at the position given by the index array.
    /// </summary>
    IRawValue[] GetValues(int[] index, int count);

    void SetValue(int[] index, IRawValue value);
  }

  public interface IRawValueArray<TValue> : IRawValueArray, IRawValue<TValue>
  {
    new IRawValue<TValue> GetValue(int[] index);
    new IRawValue<TValue>[] GetValues(int[] index, int count);

    /// <summary>
    /// This typed overload sits beside the base SetValue; it does not hide it.
    /// </summary>
    void SetValue(int[] index, IRawValue<TValue> value);
  }

  public interface IRawValueObject : IRawValue
  {
    IRawValue CallMethod(string name, IRawValue[] parameters, IEvaluationOptions options);
    /// <summary>
    /// This overload also returns, through outArgs, the values the method wrote to out parameters.
    /// </summary>
    IRawValue CallMethod(string name, IRawValue[] parameters, out IRawValue[] outArgs, IEvaluationOptions options);
    IRawValue GetMemberValue(string name, IEvaluationOptions options);
    void SetMemberValue(string name, IRawValue value, IEvaluationOptions options);
  }

  public interface IRawValueObject<TValue> : IRawValue<TValue>, IRawValueObject
  {
    new IRawValue<TValue> CallMethod(string name, IRawValue<TValue>[] parameters, IEvaluationOptions options);
    new IRawValue<TValue> CallMethod(string name, IRawValue<TValue>[] parameters, out IRawValue<TValue>[] outArgs, IEvaluationOptions options);
    new IRawValue<TValue> GetMemberValue(string name, IEvaluationOptions options);
    void SetMemberValue(string name, IRawValue<TValue> value, IEvaluationOptions options);
  }
}
