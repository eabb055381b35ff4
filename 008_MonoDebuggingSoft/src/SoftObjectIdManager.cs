/*
 * Maintains object IDs for the soft debugger. Marking records the mirror's Id against the user's
 * label and returns a user variable that holds the mirror. Unmarking removes the entry, and lookup
 * maps an object back to its label. Objects are found through array element groups or value
 * references; anything else has no mirror.
 */
using System;
using System.Collections.Generic;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftObjectIdManager : ObjectIdManager<SoftEvaluationContext, TypeMirror, Value>
  {
    private readonly Dictionary<long, string> myObjectIdsToLabelsDictionary = new Dictionary<long, string>();

    public SoftObjectIdManager(ILogger logger) : base(logger)
    {
    }

    protected override UserVariableReference<SoftEvaluationContext, TypeMirror, Value> OnMakeObjectId(
      ObjectValue objectValue,
      string name)
    {
      var mirror = GetObjectMirror(objectValue);
      if (mirror == null)
      {
        throw new ArgumentException("Failed to mark object of type " + objectValue.TypeDisplayName);
      }

      var id = mirror.Id;

      // Add throws if the same object is marked twice, so an object carries at most one label.
      myObjectIdsToLabelsDictionary.Add(id, name);

      var variableReference =
        new SoftUserVariableReference(Adaptor, ((IObjectValueSource<SoftEvaluationContext>)objectValue.Source).Context, name, mirror.Type);
      variableReference.Value = mirror;

      return variableReference;
    }

    protected override void OnRemoveObjectId(ObjectValue objectValue)
    {
      var mirror = GetObjectMirror(objectValue);
      if (mirror == null)
      {
        throw new ArgumentException("Failed to unmark object of type " + objectValue.TypeDisplayName);
      }

      // A collected object returns without its entry being removed.
      if (mirror.IsCollected)
        return;

      var id = mirror.Id;

      myObjectIdsToLabelsDictionary.Remove(id);
    }

    protected override string OnGetObjectId(ObjectValue value)
    {
      var mirror = GetObjectMirror(value);
      if (mirror == null)
      {
        return null;
      }

      var id = mirror.Id;

      // Null for an object that has no label or no mirror.
      return !myObjectIdsToLabelsDictionary.ContainsKey(id) ? null : myObjectIdsToLabelsDictionary[id];
    }

    public override void RefreshHandles()
    {
      // no custom logic for Soft debugger 
    }

    private ObjectMirror GetObjectMirror(ObjectValue value)
    {
      // An array element is reached through its group by the index in its display name, e.g. "[3]"
      // becomes "3". A range node stands for many elements and has no single object.
      if (value.Source is ArrayElementGroup<SoftEvaluationContext, TypeMirror, Value> group)
      {
        if (group.IsRange)
          return null;
        try
        {
          return group.GetElement(value.Name.TrimStart('[').TrimEnd(']')) as ObjectMirror;
        }
        catch (Exception e)
        {
          Logger.Warn(e);
          throw new ArgumentException("Selected object '" + value.Name + "' is not a valid target");
        }
      }

      // Values that are not objects, such as primitives or structs, give null.
      return ((value.Source as ValueReference<SoftEvaluationContext, TypeMirror, Value>)?.Value) as ObjectMirror;
    }

    public override bool CanMakeObjectIds
    {
      get { return true; }
    }
  }
}
