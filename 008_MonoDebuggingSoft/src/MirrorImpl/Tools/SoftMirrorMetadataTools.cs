/*
 * Adapts soft-debugger mirrors of types, methods, fields and properties to the generic metadata
 * tools interfaces used by the evaluator. Most members forward straight to a mirror property.
 * Method lookup filters by BindingFlags, either inside the debuggee when the VM protocol is new
 * enough or locally otherwise. Type availability is checked through the app domains manager that
 * is supplied at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Soft.Utils;
using Mono.Debugging.Tools;
using Event = Mono.Debugger.Soft.Mono.Debugger.Soft.DummyEventInfoMirror;

namespace Mono.Debugging.Soft.MirrorImpl.Tools;

[DebuggerSessionComponent(typeof(SoftDebuggerType))]
public class SoftMirrorMetadataTools :
  IMetadataTools<TypeMirror, MethodMirror, FieldInfoMirror, PropertyInfoMirror, Event>,
  IMetadataTools<TypeMirror, MethodMirror>
{
  private readonly SoftDebuggerAppDomainsInfo.SoftDebuggerAppDomainsManager myAppDomainsManager;

  /// <summary>
  /// Types are compared with the shared comparer for Mirror instances.
  /// </summary>
  public IEqualityComparer<TypeMirror> TypeComparer => MirrorEqualityComparer<Mirror>.Instance;

  public SoftMirrorMetadataTools([NotNull] SoftDebuggerAppDomainsInfo.SoftDebuggerAppDomainsManager appDomainsManager)
  {
    myAppDomainsManager = appDomainsManager;
  }

  public TypeMirror GetBaseType(TypeMirror type) => type.BaseType;

  public MethodMirror[] GetMethods(TypeMirror typeInfo, BindingFlags flags = BindingFlags.Default)
    => typeInfo.GetMethods().Where(mirror => MethodMirrorMatchesFlags(mirror, flags)).ToArray();

  public MethodMirror[] GetMethods(TypeMirror typeInfo, string name, bool caseSensitive = true,
    BindingFlags flags = BindingFlags.Default)
  {
    // From protocol 2.7 on, the debuggee filters by name and flags itself. DeclaredOnly is added
    // to the flags, and the case flag is inverted because this call takes an ignore-case switch.
    if (typeInfo.VirtualMachine.Version.AtLeast(2, 7))
      return typeInfo.GetMethodsByNameFlags(name, flags | BindingFlags.DeclaredOnly, !caseSensitive);
    // Older VMs return every method, which is then matched here by ordinal name comparison
    // (case-insensitive when caseSensitive is false) and by the same flag test.
    return typeInfo.GetMethods()
      .Where(mirror =>
        string.Equals(mirror.Name, name, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) &&
        MethodMirrorMatchesFlags(mirror, flags))
      .ToArray();
  }

  /// <summary>
  /// A method passes only when flags contain both its visibility flag (Public or NonPublic) and its
  /// kind flag (Static or Instance). For example, a public static method passes Public|Static but
  /// fails Public|Instance.
  /// </summary>
  private static bool MethodMirrorMatchesFlags(MethodMirror metadataMethod, BindingFlags flags)
  {
    if (metadataMethod.IsPublic && !flags.HasFlag(BindingFlags.Public))
      return false;
    if (!metadataMethod.IsPublic && !flags.HasFlag(BindingFlags.NonPublic))
      return false;
    if (metadataMethod.IsStatic && !flags.HasFlag(BindingFlags.Static))
      return false;
    if (!metadataMethod.IsStatic && !flags.HasFlag(BindingFlags.Instance))
      return false;
    return true;
  }

  public TypeMirror GetDeclaringType(MethodMirror method) => method.DeclaringType;

  public TypeMirror GetDeclaringType(TypeMirror type) => null;

  public TypeMirror[] GetNestedTypes(TypeMirror type) => type.GetNestedTypes();

  public string GetFullyQualifiedName(TypeMirror type) => type.FullName;

  public string GetShortName(TypeMirror type) => type.Name;

  public bool IsStatic(MethodMirror method) => method.IsStatic;

  /// <summary>
  /// Only the type name is looked up, across the app domains; metaMethod takes no part.
  /// </summary>
  public bool TypeIsAvailable(string typeName, MethodMirror metaMethod)
    => myAppDomainsManager.ForceGetTypesForName(typeName, true, false).Any();

  public TypeMirror GetReturnType(MethodMirror method) => method.ReturnType;

  public FieldInfoMirror[] GetFields(TypeMirror type) => type.GetFields();

  public PropertyInfoMirror[] GetProperties(TypeMirror type) => type.GetProperties();

  public Event[] GetEvents(TypeMirror type) => EmptyArray<Event>.Instance;

  public string GetName(FieldInfoMirror field) => field.Name;

  public string GetName(PropertyInfoMirror property) => property.Name;

  public string GetName(Event @event) => @event.Name;

  public bool IsStatic(FieldInfoMirror field) => field.IsStatic;

  public bool IsStatic(PropertyInfoMirror property)
  {
    // Whether the property is static is read from its getter, or from its setter when there is no
    // getter, with non-public accessors included; a property with neither accessor throws.
    var accessor = property.GetGetMethod(true) ?? property.GetSetMethod(true);
    if (accessor == null)
      throw new ArgumentException($"Invaild property {property}");
    return accessor.IsStatic;
  }

  public bool IsStatic(Event @event) => @event.IsStatic;
}
