/*
 * Lists the fields of an object or value type in the debuggee as memory view children. The type
 * and each of its base types are walked in turn. The runtime's field table gives each field's
 * offset, id and token. The token is matched against metadata to find a name, and each field
 * becomes a child built by the shared factory at its address. The node's own presentation is its
 * type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Diagnostics;
using JetBrains.Metadata.Reader.API;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Win32.MemoryView;

public class MemoryViewVariableReference : MemoryViewBaseReference {
  /// <summary>
  /// A default type id marks the end of the parent chain.
  /// </summary>
  private static readonly COR_TYPEID EmptyTypeId = new COR_TYPEID();
  public MemoryViewVariableReference(CorEvaluationContext ctx, CorObjectAdaptor adaptor, COR_TYPEID typeId, COR_TYPE_LAYOUT layout,
    ulong objectAddress, string? name, ICorDebugProcess5 process, IObjectValueSource<CorEvaluationContext>? parentSource, ulong objectSize) : base(objectAddress, name,
    parentSource, ctx, adaptor, process, typeId, layout, objectSize) { }

  protected override ObjectValue[] OnGetChildren(ObjectPath path, int index, int count, CorEvaluationContext context) {
    var children = new List<ObjectValue>();

    ProcessLayout(children, TypeId, Layout, Type, path, context);

    return children.ToArray();
  }

  public override string GetPresentationValue() {
    return TypeName;
  }

  public override ObjectValue GetValue(ObjectPath path, IEvaluationOptions options) {
    return ObjectValue.CreateObject(this, ObjectPath.CreatePath(this), new TypePresentation(TypeName),
      GetPresentationValue(), ObjectValueFlags.Object, null);
  }

  private void ProcessLayout(List<ObjectValue> children, COR_TYPEID typeId, COR_TYPE_LAYOUT layout, ICorDebugType type, ObjectPath path,
    CorEvaluationContext context) {
    // Each pass handles one type level, then moves typeId, layout and type to the parent, so
    // derived fields come before inherited ones.
    while (true) {
      if (layout.numFields > 0) {
        var typeFields = new COR_FIELD[layout.numFields];
        Process.GetTypeFields(typeId, layout.numFields, typeFields, out var length).AssertSucceeded("GetTypeFields failed");
        var metadataType = CorMetadataUtil.GetMetadataType(type, Session);
        var typeInfo = MetadataUtil.GetTypeInfoForMetadataType(metadataType);
        // When no metadata type info is found, the list is empty and every child gets a null name.
        var typeMembers = typeInfo?.GetFields() ?? new IMetadataField[0];
        for (var i = 0; i < length; i++) {
          var field = typeFields[i];
          // Entries whose field type is END produce no child.
          if (field.fieldType == CorElementType.ELEMENT_TYPE_END) continue;
          try {
            Process.GetTypeLayout(field.id, out var fieldLayout).AssertSucceeded("GetTypeLayout failed");
            var fieldMetadataInfo = typeMembers.FirstOrDefault(f => f.Token.Value == field.token);
            var fieldName = fieldMetadataInfo?.Name;

            // Offsets are relative to this object's address. For a reference-typed field, the
            // factory reads the stored pointer and follows it.
            var fieldReference =
              MemoryViewReferenceUtils.GetMemoryViewReference(Address + field.offset, fieldLayout.type, field.id,
                fieldLayout, fieldName, this, context, Adaptor, Process);
            children.Add(fieldReference.GetValue(path, context.Options));
          } catch (Exception e) {
            Adaptor.Logger.Warn(e,
              $"Failed to process field of object {TypeName} (token=({field.id.token1},{field.id.token2}),fieldType={field.fieldType},fieldOffset={field.offset}");
          }
        }
      }
      var parentId = layout.parentID;
      if (parentId.Equals(EmptyTypeId)) break;

      Process.GetTypeLayout(parentId, out var parentLayout).AssertSucceeded("GetTypeLayout failed");
      Process.GetTypeForTypeID(parentId, out var parentType).AssertSucceeded("GetTypeLayout failed");

      typeId = parentId;
      layout = parentLayout;
      type = parentType;
    }
  }
}
