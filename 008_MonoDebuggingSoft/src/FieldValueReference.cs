/*
 * Gives the evaluator a readable and writable handle on one field of a debuggee value, whether the
 * field is static or sits on an object, a struct, a string or a primitive. The constructor settles
 * the target, which is null for static fields, and derives display flags from the field's access
 * modifiers. The Value getter and setter then branch on the kind of target. Object reads can go
 * through a shared batch, and any write to an object invalidates that batch.
 */
using System;
using System.Reflection;
using Mono.Debugger.Soft;
using Mono.Debugging.Client;

namespace Mono.Debugging.Soft
{
  public class FieldValueReference : SoftValueReference
  {
    readonly FieldInfoMirror field;
    readonly Value obj;
    readonly TypeMirror declaringType;
    readonly ObjectValueFlags flags;
    readonly string vname;
    readonly FieldReferenceBatch batch;

    public FieldValueReference(SoftDebuggerAdaptor adapter, SoftEvaluationContext ctx, FieldInfoMirror field, Value obj, TypeMirror declaringType, FieldReferenceBatch batch = null)
    : this(adapter, ctx, field, obj, declaringType, null, ObjectValueFlags.Field, batch)
    {
    }

    public FieldValueReference(SoftDebuggerAdaptor adapter, SoftEvaluationContext ctx, FieldInfoMirror field, Value obj, TypeMirror declaringType, string vname, ObjectValueFlags vflags, FieldReferenceBatch batch = null)
    : base(adapter, ctx)
    {
      this.field = field;
      this.obj = obj;
      this.declaringType = declaringType;
      this.vname = vname;
      this.batch = batch;
      this.flags = vflags;
      // Static fields ignore any instance passed in; the null target later sends reads and writes
      // through the declaring type.
      if (field.IsStatic)
        this.obj = null;

      // The object's domain is handed to the context before any access to the object.
      if (obj is ObjectMirror objectMirror)
        EnsureContextHasDomain(objectMirror.Domain);

      flags |= GetFlags(field);
      // A primitive has no setter branch and its fields are read by reflection on a local copy, so
      // the reference is marked read-only.
      if (obj is PrimitiveValue)
        flags |= ObjectValueFlags.ReadOnly;
    }

    /// <summary>
    /// Always includes Field, and adds Global for static fields. At most one access flag is added,
    /// tested in this order: public, private, family, family-and-assembly (mapped to Internal),
    /// family-or-assembly.
    /// </summary>
    internal static ObjectValueFlags GetFlags(FieldInfoMirror field)
    {
      var flags = ObjectValueFlags.Field;
      if (field.IsStatic)
        flags |= ObjectValueFlags.Global;
      if (field.IsPublic)
        flags |= ObjectValueFlags.Public;
      else if (field.IsPrivate)
        flags |= ObjectValueFlags.Private;
      else if (field.IsFamily)
        flags |= ObjectValueFlags.Protected;
      else if (field.IsFamilyAndAssembly)
        flags |= ObjectValueFlags.Internal;
      else if (field.IsFamilyOrAssembly)
        flags |= ObjectValueFlags.InternalProtected;
      return flags;
    }

    public override ObjectValueFlags Flags => flags;

    /// <summary>
    /// An explicit display name given to the constructor overrides the field's own name.
    /// </summary>
    public override string Name => vname ?? this.field.Name;

    public override TypeMirror Type => this.field.FieldType;

    public override TypeMirror DeclaringType => this.field.DeclaringType;

    public override Value Value
    {
      get
      {
        if (obj == null)
        {
          // The declaring type is forced to load before its static field is read.
          Adapter.ForceLoadType(Context, declaringType);
          // Runtimes at protocol version 2.19 or later get the current thread with the read. Older
          // runtimes use the overload that takes no thread.
          return !Context.Session.VirtualMachine.Version.AtLeast(2, 19)
            ? declaringType.GetValue(this.field)
            : declaringType.GetValue(this.field, Context.Thread);
        }

        if (obj is ObjectMirror objectMirror)
        {
          // When a shared batch is present it answers the read instead of a direct request to the
          // object.
          return batch != null
            ? batch.GetValue(this.field)
            : objectMirror.GetValue(this.field);
        }

        if (obj is StructMirror structMirror)
        {
          // The position in Fields is the count of non-static fields declared before this one. For
          // example, with fields static A, B and C, field C gets index 1.
          int idx = 0;
          foreach (var elem in structMirror.Type.GetFields())
          {
            if (elem.IsStatic)
              continue;
            if (elem == this.field)
              break;
            idx++;
          }
          return structMirror.Fields[idx];
        }

        if (obj is StringMirror stringMirror)
        {
          // The string is available as a local value, so the field is read by reflection on the
          // local string type. The result is then re-created as a debuggee value in the context's
          // domain.
          var f = typeof(string).GetField(this.field.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
          return Context.Session.VirtualMachine.CreateValue(f.GetValue(stringMirror.Value), Context.Domain);
        }

        var primitiveValue = (PrimitiveValue)obj;
        // A primitive holding null has no fields to read, so null is returned.
        if (primitiveValue.Value is null)
          return null;

        var field2 = primitiveValue.Value.GetType().GetField(
          this.field.Name,
          BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
        );
        return Context.Session.VirtualMachine.CreateValue(field2.GetValue(primitiveValue.Value), Context.Domain);
      }
      set
      {
        if (obj == null)
        {
          declaringType.SetValue(this.field, value);
        }
        else if (obj is ObjectMirror objectMirror)
        {
          // Cached batch values are dropped before the write, so a later read can't return the old
          // value.
          batch?.Invalidate();
          objectMirror.SetValue(this.field, value);
        }
        else if (obj is StructMirror structMirror)
        {
          // Uses the same count of preceding non-static fields as the getter.
          int ind = 0;
          foreach (var elem in structMirror.Type.GetFields())
          {
            if (elem.IsStatic)
              continue;
            if (elem == this.field)
              break;
            ind++;
          }
          if (ind != -1)
            structMirror.Fields[ind] = value;
        }
        else
        {
          // String and primitive targets cannot be written.
          throw new NotSupportedException();
        }
      }
    }
  }
}
