/*
 * Models the values the debugger shows. ObjectValueFlags combine a kind bit (object, array,
 * primitive, unknown, error and the like) with origin and access bits, and masks pick out the
 * origin or access group. ObjectPath is an immutable chain of names that locates a value again and
 * compares by content. ObjectValue is built only through static factories, which set a source,
 * path, type and presentation and add the kind flag. Children come from the source on first
 * request, are cached, and take the parent's frame when they have none of their own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;
using Mono.Debugging.Backend;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Client.DebuggerOptions;

namespace Mono.Debugging.Client
{
  /// <summary>
  /// Each member is a bit of a long. Bit 26 is the highest one used, so bits 27 to 63 are free for
  /// new members.
  /// </summary>
  [Flags]
  public enum ObjectValueFlags : long
  {
    None = 0,
    Object = 1 << 0,
    Array = 1 << 1,
    Primitive = 1 << 2,
    Unknown = 1 << 3,
    Error = 1 << 4,
    NotSupported = 1 << 5,
    Evaluating = 1 << 6,
    ImplicitNotSupported = 1 << 7,
    Global = 1 << 8,
    Field = 1 << 9,
    Property = 1 << 10,
    Parameter = 1 << 11,
    LocalVariable = 1 << 12,
    Variable = 1 << 13,
    Literal = 1 << 14,
    Group = 1 << 15,
    Type = 1 << 16,
    Namespace = 1 << 17,
    Method = 1 << 18,
    ReadOnly = 1 << 19,
    Public = 1 << 20,
    Protected = 1 << 21,
    Internal = 1 << 22,
    Private = 1 << 23,
    /// <summary>
    /// InternalProtected sets both bits, so a value carrying it also tests true for Internal alone
    /// and for Protected alone.
    /// </summary>
    InternalProtected = Internal | Protected,
    IsNull = 1 << 24,
    ReturnValue = 1 << 25,
    IsException = 1 << 26,

    /// <summary>
    /// Masking keeps only the origin: Flags &amp; OriginMask gives Field for a public read-only
    /// field, dropping Public and ReadOnly.
    /// </summary>
    OriginMask = Field | Property | Parameter | LocalVariable | Variable | Literal | Global | Group | Type | Namespace | Method,
    AccessMask = Public | Protected | Internal | Private,
  }

  /// <summary>
  /// The path of names from a frame's value down to a child value, by which a source finds a value again.
  /// </summary>
  [Serializable]
  public sealed class ObjectPath
  {
    /// <summary>
    /// Holds the array passed in. Append builds a new array and never changes this one.
    /// </summary>
    private readonly string[] myPath;

    public ObjectPath(params string[] path)
    {
      myPath = path;
    }

    public int Length => myPath.Length;
    public string this[int index] => myPath[index];
    /// <summary>
    /// An empty path gives an empty name, never null. Path (a, b) gives b.
    /// </summary>
    [NotNull] public string LastName => myPath.Length == 0 ? "" : myPath[myPath.Length - 1];

    /// <summary>
    /// Returns a new path and leaves the receiver unchanged: (a, b).Append(c) has length 3, while
    /// (a, b) keeps length 2.
    /// </summary>
    public ObjectPath Append(string name) => new ObjectPath(myPath.Concat(new[] {name}).ToArray());

    /// <summary>The names of the source and its parents, outermost first.</summary>
    public static ObjectPath CreatePath([NotNull] IDebuggerHierarchicalObject source)
    {
      var names = new List<string>();
      // Walks up through ParentSource and inserts each name at the front, so child c of b of a
      // yields the path a, b, c.
      for (var current = source; current != null; current = current.ParentSource)
        names.Insert(0, current.Name);
      return new ObjectPath(names.ToArray());
    }

    public override string ToString() => string.Join(".", myPath);
    /// <summary>
    /// Equal when both hold the same names in the same order. GetHashCode follows the same rule, so
    /// paths work as dictionary keys.
    /// </summary>
    public override bool Equals(object obj) => obj is ObjectPath other && myPath.SequenceEqual(other.myPath);
    /// <summary>
    /// Null names hash as 0. Path (a) hashes to 17 * 31 + a's hash, and order changes the result.
    /// </summary>
    public override int GetHashCode() => myPath.Aggregate(17, (hash, name) => hash * 31 + (name?.GetHashCode() ?? 0));
  }

  /// <summary>
  /// A value as the front end shows it: name, type, presentation and flags, with its children read from its source
  /// on demand.
  /// </summary>
  [Serializable]
  public class ObjectValue
  {
    /// <summary>
    /// Null means not yet read. An empty array means read, with no children, and is never reread.
    /// </summary>
    private ObjectValue[] myChildren;
    private ValuePresentation myPresentation;

    protected ObjectValue()
    {
    }

    [CanBeNull] public IObjectValueSource Source { get; private set; }
    [NotNull] public ObjectPath Path { get; private set; } = new ObjectPath();
    [NotNull] public string Name { get; set; } = "";
    [CanBeNull] public string TypeName => TypePresentation?.TypeName;
    [CanBeNull] public string TypeDisplayName => TypePresentation?.DisplayTypeName;
    [CanBeNull] public TypePresentation TypePresentation { get; private set; }
    public ObjectValueFlags Flags { get; private set; }

    /// <summary>The value's .NET form where it is a primitive (number, char, bool, string).</summary>
    [CanBeNull] public object RawPrimitive { get; private set; }

    /// <summary>An identity of the debuggee object shown, for telling the same object twice; 0 where unknown.</summary>
    public long SourceId { get; set; }

    [CanBeNull] public int[] ArrayDimensions { get; private set; }

    /// <summary>The frame the value was read in.</summary>
    [CanBeNull] public IStackFrame ParentFrame { get; set; }

    [NotNull] public ValuePresentation Presentation
    {
      // A missing presentation reads as ValuePresentation.Null, so Presentation is never null.
      get => myPresentation ?? ValuePresentation.Null;
      // A presentation that can be attached is told its owning value as soon as it is assigned.
      private set
      {
        myPresentation = value;
        (value as IAttachableValuePresentation)?.AttachToObject(this);
      }
    }

    [CanBeNull] public string Value => Presentation.Value;
    [CanBeNull] public string DisplayValue => Presentation.DisplayValue;

    public bool IsNull => (Flags & ObjectValueFlags.IsNull) != 0;
    public bool IsError => (Flags & ObjectValueFlags.Error) != 0;
    public bool IsUnknown => (Flags & ObjectValueFlags.Unknown) != 0;
    public bool IsNotSupported => (Flags & ObjectValueFlags.NotSupported) != 0;
    public bool IsImplicitNotSupported => (Flags & ObjectValueFlags.ImplicitNotSupported) != 0;
    public bool IsEvaluating => (Flags & ObjectValueFlags.Evaluating) != 0;
    public bool IsPrimitive => (Flags & ObjectValueFlags.Primitive) != 0;
    public bool IsArray => (Flags & ObjectValueFlags.Array) != 0;
    public bool IsReadOnly => (Flags & ObjectValueFlags.ReadOnly) != 0;
    /// <summary>
    /// A value created with null children and no source has no children, and neither does any
    /// primitive, null, error or unknown value.
    /// </summary>
    public bool HasChildren => !IsPrimitive && !IsNull && !IsError && !IsUnknown && (Source != null || myChildren != null);

    /// <summary>The children, read from the source once; empty for a value without them.</summary>
    [NotNull, ItemNotNull]
    public ObjectValue[] GetAllChildren(IEvaluationOptions options = null)
    {
      // Because of the cache, repeated calls return the same array and read the source once; the
      // options of later calls are ignored.
      if (myChildren != null) return myChildren;
      // The empty result is cached too, so the check is not repeated.
      if (!HasChildren) return myChildren = new ObjectValue[0];
      // When no options are given, the source context's options are used. A null answer from the
      // source becomes an empty array.
      myChildren = Source.GetChildren(Path, -1, -1, options ?? Source.Context?.Options) ?? new ObjectValue[0];
      // Children that know no frame take this value's frame, so every level of an expanded tree
      // stays tied to the frame it was read in.
      foreach (var child in myChildren)
        child.ParentFrame = child.ParentFrame ?? ParentFrame;
      return myChildren;
    }

    /// <summary>
    /// Reads all children to search them. The first child with an equal name wins, and null comes
    /// back when none matches.
    /// </summary>
    [CanBeNull] public ObjectValue GetChild([NotNull] string name) => GetAllChildren().FirstOrDefault(x => x.Name == name);

    /// <summary>The primitive converted to T (invariant culture).</summary>
    public T ToPrimitive<T>() =>
      RawPrimitive is T value ? value : (T) System.Convert.ChangeType(RawPrimitive ?? Value, typeof(T), CultureInfo.InvariantCulture);

    public override string ToString() => $"{Name} = {DisplayValue}";

    /// <summary>
    /// Every factory passes through here. The name is always the path's last name, and a null path
    /// becomes an empty one with an empty name.
    /// </summary>
    private static ObjectValue Create(IObjectValueSource source, ObjectPath path, TypePresentation type, ValuePresentation presentation,
      ObjectValueFlags flags, ObjectValue[] children = null)
    {
      return new ObjectValue
      {
        Source = source,
        Path = path ?? new ObjectPath(),
        Name = path?.LastName ?? "",
        TypePresentation = type,
        Presentation = presentation,
        Flags = flags,
        myChildren = children,
      };
    }

    public static ObjectValue CreatePrimitive(IObjectValueSource source, ObjectPath path, TypePresentation type, ValuePresentation value,
      ObjectValueFlags flags, object rawPrimitive = null)
    {
      // Primitives get an empty child array up front, so they never ask their source for children.
      var result = Create(source, path, type, value, flags | ObjectValueFlags.Primitive, new ObjectValue[0]);
      // Without a raw value the presentation's text is kept as the raw value, and ToPrimitive then
      // converts that text.
      result.RawPrimitive = rawPrimitive ?? value.Value;
      return result;
    }

    public static ObjectValue CreateObject(IObjectValueSource source, ObjectPath path, TypePresentation type, ValuePresentation value,
      ObjectValueFlags flags, ObjectValue[] children) =>
      Create(source, path, type, value, flags | ObjectValueFlags.Object, children);

    public static ObjectValue CreateArray(IObjectValueSource source, ObjectPath path, TypePresentation type, int[] dimensions,
      ObjectValueFlags flags, ObjectValue[] children)
    {
      // The presentation is built from the type's display name and the dimensions: type int with
      // dimensions 3, 4 gives {int[3, 4]}. A null type and null dimensions give {[]}.
      var result = Create(source, path, type,
        new SimpleValuePresentation("{" + type?.DisplayTypeName + "[" + string.Join(", ", dimensions ?? new int[0]) + "]}", StringPresentationKind.Raw),
        flags | ObjectValueFlags.Array, children);
      result.ArrayDimensions = dimensions;
      return result;
    }

    /// <summary>
    /// Unlike the other factories it takes one name and makes a one-name path from it.
    /// </summary>
    public static ObjectValue CreateNullObject(IObjectValueSource source, string name, TypePresentation type, ObjectValueFlags flags) =>
      Create(source, new ObjectPath(name), type, ValuePresentation.Null, flags | ObjectValueFlags.Object | ObjectValueFlags.IsNull, new ObjectValue[0]);

    /// <summary>
    /// Flags default to None when none are given.
    /// </summary>
    public static ObjectValue CreateUnknown(IObjectValueSource source, ObjectPath path, TypePresentation type, ObjectValueFlags? flags = null) =>
      Create(source, path, type, new SimpleValuePresentation("", StringPresentationKind.Normal), (flags ?? ObjectValueFlags.None) | ObjectValueFlags.Unknown, new ObjectValue[0]);

    public static ObjectValue CreateUnknown([NotNull] string name) => CreateUnknown(null, new ObjectPath(name), null);

    public static ObjectValue CreateError(IObjectValueSource source, ObjectPath path, TypePresentation type, [NotNull] string message, ObjectValueFlags flags) =>
      Create(source, path, type, new SimpleValuePresentation(message, StringPresentationKind.Error), flags | ObjectValueFlags.Error, new ObjectValue[0]);

    public static ObjectValue CreateNotSupported(IObjectValueSource source, ObjectPath path, TypePresentation type, [NotNull] string message, ObjectValueFlags flags) =>
      Create(source, path, type, new SimpleValuePresentation(message, StringPresentationKind.Error), flags | ObjectValueFlags.NotSupported, new ObjectValue[0]);

    public static ObjectValue CreateImplicitNotSupported(IObjectValueSource source, ObjectPath path, TypePresentation type, ObjectValueFlags flags) =>
      Create(source, path, type, new SimpleValuePresentation("Implicit evaluation is disabled", StringPresentationKind.Error), flags | ObjectValueFlags.ImplicitNotSupported, new ObjectValue[0]);

    /// <summary>
    /// The expression text becomes the value's name. The flags are NotSupported, not Error, so
    /// IsError is false for this value.
    /// </summary>
    public static ObjectValue CreateFrameEvaluationNotSupportedError([NotNull] string expression) =>
      CreateNotSupported(null, new ObjectPath(expression), null, "Expressions cannot be evaluated in this frame", ObjectValueFlags.None);
  }
}
