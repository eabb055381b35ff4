// Stand-in for the maker's metadata library (JetBrains.Metadata.Utils): queries over metadata types - generic
// substitution, equality, base types, interfaces, value-type and primitive checks.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Reader.API;

namespace JetBrains.Metadata.Utils
{
  public static class MetadataTypeEx
  {
    public static bool IsInt(this IMetadataType type) => type is IMetadataClassType classType && classType.Type.FullyQualifiedName == "System.Int32";

    /// <summary>The generic parameters of the class's type mapped to its arguments.</summary>
    public static Dictionary<IMetadataGenericArgument, IMetadataType> GetSubstitution(this IMetadataClassType owner)
    {
      var result = new Dictionary<IMetadataGenericArgument, IMetadataType>();
      var parameters = owner.Type.GenericParameters;
      for (var i = 0; i < parameters.Length && i < owner.Arguments.Length; i++)
        result[parameters[i]] = owner.Arguments[i];
      return result;
    }

    /// <summary>The type as seen from inside itself: its generic parameters as arguments.</summary>
    public static IMetadataClassType AsOpenClassType(this IMetadataTypeInfo typeInfo) =>
      new MetadataClassType(typeInfo, typeInfo.GenericParameters.Select(x => (IMetadataType) new MetadataGenericArgumentReferenceType(x)).ToArray());

    public static IMetadataClassType GetSubstitutionOwner(this IMetadataType type) => type as IMetadataClassType;

    public static bool IsEqualTo(this IMetadataType type, IMetadataType other)
    {
      if (ReferenceEquals(type, other)) return true;
      if (type == null || other == null) return false;
      switch (type)
      {
        case IMetadataClassType classType:
          return other is IMetadataClassType otherClass && classType.Type.FullyQualifiedName == otherClass.Type.FullyQualifiedName &&
                 classType.Type.Assembly?.AssemblyName?.Name == otherClass.Type.Assembly?.AssemblyName?.Name &&
                 classType.Arguments.Length == otherClass.Arguments.Length &&
                 classType.Arguments.Zip(otherClass.Arguments, (x, y) => x.IsEqualTo(y)).All(x => x);
        case IMetadataArrayType arrayType:
          return other is IMetadataArrayType otherArray && arrayType.Rank == otherArray.Rank && arrayType.IsVector == otherArray.IsVector &&
                 arrayType.ElementType.IsEqualTo(otherArray.ElementType);
        case IMetadataPointerType pointerType:
          return other is IMetadataPointerType otherPointer && pointerType.Type.IsEqualTo(otherPointer.Type);
        case IMetadataReferenceType referenceType:
          return other is IMetadataReferenceType otherReference && referenceType.Type.IsEqualTo(otherReference.Type);
        case IMetadataGenericArgumentReferenceType argumentType:
          return other is IMetadataGenericArgumentReferenceType otherArgument && argumentType.Argument.Kind == otherArgument.Argument.Kind &&
                 argumentType.Argument.Index == otherArgument.Argument.Index;
        default:
          return type.FullName == other.FullName;
      }
    }

    public static IMetadataTypeInfo GetTypeInfoForMetadataType(this IMetadataType type)
    {
      switch (type)
      {
        case IMetadataClassType classType: return classType.Type;
        case MetadataArrayType arrayType: return arrayType.ArrayTypeInfo;
        default: return null;
      }
    }

    /// <summary>The base class with the type's generic arguments put in; null for System.Object, interfaces and others.</summary>
    public static IMetadataType GetBaseType(this IMetadataType type)
    {
      switch (type)
      {
        case IMetadataClassType classType:
          return classType.Type.Base?.SubstituteGenericArguments(classType.GetSubstitution());
        case MetadataArrayType arrayType:
          return arrayType.ArrayTypeInfo == null ? null : new MetadataClassType(arrayType.ArrayTypeInfo, new IMetadataType[0]);
        default:
          return null;
      }
    }

    public static bool IsBaseOf(this IMetadataType baseType, IMetadataType type)
    {
      for (var current = type; current != null; current = current.GetBaseType())
        if (baseType.IsEqualTo(current))
          return true;
      return false;
    }

    /// <summary>True when the interface is among those the type or its bases implement, directly or through other interfaces.</summary>
    public static bool IsImplementedBy(this IMetadataType interfaceType, IMetadataType type)
    {
      var visited = new List<IMetadataType>();
      var pending = new Stack<IMetadataType>();
      for (var current = type; current != null; current = current.GetBaseType())
        pending.Push(current);
      while (pending.Count > 0)
      {
        var current = pending.Pop();
        if (visited.Any(x => x.IsEqualTo(current))) continue;
        visited.Add(current);
        if (current != type && interfaceType.IsEqualTo(current)) return true;
        if (current is IMetadataClassType classType)
          foreach (var implemented in classType.Type.Interfaces)
            pending.Push(implemented.SubstituteGenericArguments(classType.GetSubstitution()));
      }
      return false;
    }

    public static bool IsInterface(this IMetadataType type) => type is IMetadataClassType classType && classType.Type.IsInterface;

    public static bool IsValueType(this IMetadataType type)
    {
      if (!(type is IMetadataClassType classType)) return false;
      var baseName = classType.Type.Base?.Type.FullyQualifiedName;
      return baseName == "System.Enum" || baseName == "System.ValueType" && classType.Type.FullyQualifiedName != "System.Enum";
    }

    public static bool IsEnum(this IMetadataType type) => type is IMetadataClassType classType && classType.Type.Base?.Type.FullyQualifiedName == "System.Enum";

    public static bool IsDelegate(this IMetadataType type) =>
      type is IMetadataClassType classType && classType.Type.Base?.Type.FullyQualifiedName == "System.MulticastDelegate";

    public static bool IsNullable(this IMetadataType type) => type is IMetadataClassType classType && classType.Type.FullyQualifiedName == "System.Nullable`1";

    /// <summary>True for types of the runtime's core library (the assembly that defines System.Object).</summary>
    public static bool IsRuntimeCoreLibType(this IMetadataType type) =>
      type is IMetadataClassType classType && classType.Type.Assembly?.GetTypeInfoFromQualifiedName("System.Object", false) != null &&
      classType.Type.Assembly.ReferencedAssembliesNames.Length == 0;

    public static ElementType ToElementType(this IMetadataType type)
    {
      if (!(type is IMetadataClassType classType) || classType.Arguments.Length > 0) return ElementType.End;
      switch (classType.Type.FullyQualifiedName)
      {
        case "System.Boolean": return ElementType.Boolean;
        case "System.Char": return ElementType.Char;
        case "System.SByte": return ElementType.I1;
        case "System.Byte": return ElementType.U1;
        case "System.Int16": return ElementType.I2;
        case "System.UInt16": return ElementType.U2;
        case "System.Int32": return ElementType.I4;
        case "System.UInt32": return ElementType.U4;
        case "System.Int64": return ElementType.I8;
        case "System.UInt64": return ElementType.U8;
        case "System.Single": return ElementType.R4;
        case "System.Double": return ElementType.R8;
        case "System.IntPtr": return ElementType.I;
        case "System.UIntPtr": return ElementType.U;
        case "System.String": return ElementType.String;
        case "System.Object": return ElementType.Object;
        case "System.Void": return ElementType.Void;
        default: return ElementType.End;
      }
    }

    public static bool IsConstructor(this IMetadataMethod method) => method.IsRuntimeSpecialName && (method.Name == ".ctor" || method.Name == ".cctor");
  }

  public static class MetadataHelpers
  {
    public static bool IsValueType(IMetadataType type) => type.IsValueType();

    public static bool IsValueType(IMetadataTypeInfo typeInfo) => typeInfo != null && new MetadataClassType(typeInfo, new IMetadataType[0]).IsValueType();

    public static bool IsInt(IMetadataType type)
    {
      var elementType = type.ToElementType();
      return elementType == ElementType.I4 || elementType == ElementType.I;
    }

    public static bool IsSByte(IMetadataType type) => type.ToElementType() == ElementType.I1;
    public static bool IsShort(IMetadataType type) => type.ToElementType() == ElementType.I2;
    public static bool IsLong(IMetadataType type) => type.ToElementType() == ElementType.I8;
    public static bool IsByte(IMetadataType type) => type.ToElementType() == ElementType.U1;
    public static bool IsUShort(IMetadataType type) => type.ToElementType() == ElementType.U2;
    public static bool IsUInt(IMetadataType type) => type.ToElementType() == ElementType.U4 || type.ToElementType() == ElementType.U;
    public static bool IsULong(IMetadataType type) => type.ToElementType() == ElementType.U8;
    public static bool IsFloat(IMetadataType type) => type.ToElementType() == ElementType.R4;
    public static bool IsDouble(IMetadataType type) => type.ToElementType() == ElementType.R8;
    public static bool IsChar(IMetadataType type) => type.ToElementType() == ElementType.Char;
    public static bool IsDecimal(IMetadataType type) => type is IMetadataClassType classType && classType.Type?.FullyQualifiedName == "System.Decimal";
    public static bool IsNullable(IMetadataType type) => type.IsNullable();

    /// <summary>T of a Nullable&lt;T&gt;; null for any other type.</summary>
    public static IMetadataType GetUnderlyingNullableType(IMetadataType type) =>
      type.IsNullable() && type is IMetadataClassType classType && classType.Arguments.Length == 1 ? classType.Arguments[0] : null;
  }
}
