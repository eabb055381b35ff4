using System;
using System.Collections.Immutable;
using JetBrains.Annotations;

namespace Mono.Debugging.Backend
{
  /// <summary>How a part of a shown value is highlighted.</summary>
  public enum StringPresentationKind
  {
    Normal,
    Raw,
    String,
    Numerical,
    Boolean,
    Comment,
    Keyword,
    Error,
    PinToTop,
  }

  /// <summary>One highlighted piece of a shown value.</summary>
  public sealed class ValuePresentationPart
  {
    public static readonly ValuePresentationPart OpenBracePart = new ValuePresentationPart("{", StringPresentationKind.Raw);
    public static readonly ValuePresentationPart ClosedBracePart = new ValuePresentationPart("}", StringPresentationKind.Raw);

    public ValuePresentationPart([NotNull] string value, StringPresentationKind kind)
    {
      Value = value;
      Kind = kind;
    }

    [NotNull] public string Value { get; }
    public StringPresentationKind Kind { get; }
    public override string ToString() => Value;
  }

  /// <summary>
  /// A value as the debugger shows it: the text to copy (Value), the text to show (DisplayValue), its kind and extra
  /// information (for example the hexadecimal form), and the highlighted parts, computed on first use.
  /// </summary>
  public abstract class ValuePresentation
  {
    public static readonly ValuePresentation Null = new SimpleValuePresentation("null", StringPresentationKind.Keyword);

    private Lazy<ComplexDisplayValue> myComplexDisplayValue;

    protected ValuePresentation()
    {
      myComplexDisplayValue = new Lazy<ComplexDisplayValue>(ComputeComplexDisplayValue);
    }

    public abstract string Value { get; }
    public abstract string DisplayValue { get; }
    public abstract StringPresentationKind Kind { get; }
    [CanBeNull] public abstract string AdditionalInfo { get; }

    public Lazy<ComplexDisplayValue> ComplexDisplayValue => myComplexDisplayValue;

    /// <summary>Plain text shown as it is.</summary>
    public static implicit operator ValuePresentation([CanBeNull] string value) =>
      value == null ? null : new SimpleValuePresentation(value, StringPresentationKind.Raw);

    public static explicit operator string([CanBeNull] ValuePresentation presentation) => presentation?.Value;

    protected virtual ComplexDisplayValue ComputeComplexDisplayValue() =>
      new ComplexDisplayValue(ImmutableList.Create(new ValuePresentationPart(DisplayValue ?? "", Kind)), false);

    public override string ToString() => DisplayValue;
  }

  public class SimpleValuePresentation : ValuePresentation
  {
    public SimpleValuePresentation([NotNull] string value, StringPresentationKind kind) : this(value, null, kind, null)
    {
    }

    /// <summary>A value shown differently from how it is copied, as a char shows its code and its literal.</summary>
    public SimpleValuePresentation([NotNull] string value, [NotNull] string displayValue) : this(value, displayValue, StringPresentationKind.Normal, null)
    {
    }

    public SimpleValuePresentation([NotNull] string value, [CanBeNull] string displayValue, StringPresentationKind kind, [CanBeNull] string additionalInfo)
    {
      Value = value;
      DisplayValue = displayValue ?? value;
      Kind = kind;
      AdditionalInfo = additionalInfo;
    }

    public override string Value { get; }
    public override string DisplayValue { get; }
    public override StringPresentationKind Kind { get; }
    public override string AdditionalInfo { get; }
  }

  /// <summary>How a value's type is shown.</summary>
  public class TypePresentation
  {
    public TypePresentation([NotNull] string typeName, [CanBeNull] string displayTypeName = null)
    {
      TypeName = typeName;
      DisplayTypeName = displayTypeName ?? typeName;
    }

    [NotNull] public string TypeName { get; }
    [NotNull] public string DisplayTypeName { get; }
    public override string ToString() => DisplayTypeName;
  }
}
