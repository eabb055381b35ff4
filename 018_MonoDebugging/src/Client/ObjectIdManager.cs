/*
 * Base for debugger-specific managers that attach user-chosen labels to values so they can be
 * referred to later. Labels and their references live in the injected user-objects store.
 * Subclasses create, remove and look up the runtime references through the abstract hooks, and
 * report support through CanMakeObjectIds. Public methods catch every exception, log it, and
 * return null or do nothing; MakeObjectId also sends an error notification through the session.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Client
{
  public abstract class ObjectIdManager<TContext, TType, TValue> : IObjectIdManager
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    [Injected]
    protected IUserObjects<TContext, TType, TValue> UserObjects { get; set; }

    [Injected]
    protected DebuggerSession<TContext, TType, TValue> DebuggerSession { get; set; }

    [Injected]
    protected IObjectValueAdaptor<TContext, TType, TValue> Adaptor { get; set; }
    
    public ILogger Logger { get; }

    protected ObjectIdManager(ILogger logger)
    {
      Logger = logger;
    }

    /// <summary>
    /// False by default, which makes MakeObjectId fail and lets GetObjectId find only labels
    /// already stored.
    /// </summary>
    public virtual bool CanMakeObjectIds => false;

    public string MakeObjectId(ObjectValue value, string label)
    {
      try
      {
        // Thrown inside the try, so an unsupported debugger gets a user notification and a null
        // result rather than an exception.
        if (!CanMakeObjectIds)
          throw new NotSupportedException(
            "Debugger doesn't support creation of object ids");

        var exists = UserObjects.GetObject(label);
        // A duplicate label is refused before the subclass creates anything.
        if (exists != null)
          throw new ArgumentException("Object label already exists");

        var reference = OnMakeObjectId(value, label);
        // A null reference from the subclass returns null with no notification; only a non-null
        // reference is stored under the label.
        if (reference != null)
        {
          UserObjects.Add(label, reference);
          return label;
        }

        return null;
      }
      catch (Exception ex)
      {
        DebuggerSession.RaiseTargetNotificationSent($"Failed to create object id: {ex.Message}",
          NotificationType.Error, NotificationSubject.Default);
        Logger.Warn(ex, "Failed to create object id");
        return null;
      }
    }

    protected abstract UserVariableReference<TContext, TType, TValue> OnMakeObjectId(ObjectValue objectValue,
      string name);

    public void RemoveObjectId(ObjectValue value)
    {
      try
      {
        var id = GetObjectId(value);
        if (id == null)
        {
          Logger.Error("Failed to found object label by object value " + value.Name);
          return;
        }

        // The store entry is removed before the subclass hook runs, so if the hook throws, the
        // entry stays removed.
        UserObjects.Remove(id);
        OnRemoveObjectId(value);
      }
      catch (Exception e)
      {
        Logger.Error(e, "Failed to delete object id");
      }
    }

    protected abstract void OnRemoveObjectId(ObjectValue objectValue);

    public string GetObjectId(ObjectValue value)
    {
      try
      {
        var id = value.Name;
        // If the value's name is already a stored label, that name is returned without asking the
        // subclass.
        if (UserObjects.Contains(id))
          return id;

        if (!CanMakeObjectIds)
          return null;

        // Values that are still evaluating, in error, or in an unsupported or unknown state yield
        // null.
        if (value.IsEvaluating || value.IsError || value.IsImplicitNotSupported ||
            value.IsNotSupported || value.IsUnknown)
          return null;

        return OnGetObjectId(value);
      }
      catch (Exception e)
      {
        Logger.Warn(e, "Failed to get object id");
        return null;
      }
    }

    [CanBeNull] protected abstract string OnGetObjectId(ObjectValue value);

    public abstract void RefreshHandles();
  }
}
