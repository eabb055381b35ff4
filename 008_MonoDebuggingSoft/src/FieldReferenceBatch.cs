using System.Collections.Generic;
using JetBrains.Annotations;
using Mono.Debugger.Soft;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// The instance fields of one object, read from the debuggee in one call when the first of them is asked for.
  /// </summary>
  public class FieldReferenceBatch
  {
    private readonly ObjectMirror myObject;
    private readonly List<FieldInfoMirror> myFields = new List<FieldInfoMirror>();
    private Dictionary<long, Value> myValues;

    public FieldReferenceBatch([NotNull] ObjectMirror obj)
    {
      myObject = obj;
    }

    public void Add([NotNull] FieldInfoMirror field) => myFields.Add(field);

    [CanBeNull]
    public Value GetValue([NotNull] FieldInfoMirror field)
    {
      if (myValues == null)
      {
        var values = myObject.GetValues(myFields);
        myValues = new Dictionary<long, Value>();
        for (var i = 0; i < myFields.Count; i++)
          myValues[myFields[i].Id] = values[i];
      }
      return myValues.TryGetValue(field.Id, out var value) ? value : myObject.GetValue(field);
    }

    /// <summary>Forgets the values read (a field was written).</summary>
    public void Invalidate() => myValues = null;
  }
}
