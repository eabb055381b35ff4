/*
 * Presents one field as a ValueReference. Nothing is cached, so Value, Type and the setter each
 * read the field again from the debuggee: through the owner type for a static field, or through
 * the owner object for an instance one.
 */
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Reader.API;
using JetBrains.UI.Interop;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32
{
  /// <summary>
  /// A field of an object, or a static field of a type; it is read again on every access.
  /// </summary>
  public class FieldReference : ValueReference<CorEvaluationContext, ICorDebugType, ICorValue>
  {
    private readonly ICorValue myOwner;
    private readonly ICorDebugType myOwnerType;
    private readonly IMetadataField myField;
    private readonly string myName;
    private readonly ObjectValueFlags myFlags;

    public FieldReference([NotNull] CorObjectAdaptor adapter, [NotNull] CorEvaluationContext ctx, [CanBeNull] ICorValue owner,
      [NotNull] ICorDebugType ownerType, [NotNull] IMetadataField field, [CanBeNull] string name, ObjectValueFlags flags)
      : base(adapter, ctx)
    {
      myOwner = owner;
      myOwnerType = ownerType;
      myField = field;
      myName = name;
      myFlags = flags;
    }

    /// <summary>
    /// A name given at construction overrides the metadata name.
    /// </summary>
    public override string Name => myName ?? myField.Name;

    /// <summary>
    /// Static fields are always flagged Global, on top of the flags given.
    /// </summary>
    public override ObjectValueFlags Flags => myFlags | (myField.IsStatic ? ObjectValueFlags.Global : ObjectValueFlags.None);

    public override ICorDebugType DeclaringType => myOwnerType;

    /// <summary>
    /// Reads the field again and asks the stored value for its exact type.
    /// </summary>
    public override ICorDebugType Type => Value.Value.GetExactType();

    public override ICorValue Value
    {
      get
      {
        ICorDebugValue value;
        if (myField.IsStatic)
        {
          // Static reads need the evaluation frame as well as the field token; no owner object is
          // used, so it may be null.
          myOwnerType.GetStaticFieldValue(myField.Token.Value, Context.Frame, out value).AssertSucceeded("type.GetStaticFieldValue()");
        }
        else
        {
          // The owner is dereferenced and unboxed first, so a boxed struct owner reads the field
          // of its contents.
          var objectValue = myOwner.Value.GetRealObject<ICorDebugObjectValue>(Context, true);
          objectValue.GetFieldValue(myOwnerType.GetClass(), myField.Token.Value, out value).AssertSucceeded("object.GetFieldValue()");
        }
        return SimpleCorValue.Create(value);
      }
      // The setter reads the field afresh and copies the new value into that place.
      set => value.Value.CopyTo(Value.Value, true);
    }
  }
}
