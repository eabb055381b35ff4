/*
 * Represents a memory-view slot that holds a null reference: it shows "null", the inherited type
 * name and no children.
 */
using System;
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Win32.MemoryView
{
	public class MemoryViewNullReference : MemoryViewBaseReference
	{
		public MemoryViewNullReference(
			ulong address,
			string name,
			IObjectValueSource<CorEvaluationContext> parentSource,
			CorEvaluationContext context,
			CorObjectAdaptor adaptor,
			ICorDebugProcess5 process,
			COR_TYPEID typeId,
			COR_TYPE_LAYOUT layout,
			ulong objectSize)
			: base(address, name, parentSource, context, adaptor, process, typeId, layout, objectSize)
		{
		}

		public override string GetPresentationValue()
		{
			return "null";
		}

		public override ObjectValue GetValue(ObjectPath path, IEvaluationOptions options)
		{
			// The value is built from the stored Name rather than from the requested path.
			return ObjectValue.CreateNullObject(this, Name, new TypePresentation(TypeName), ObjectValueFlags.None);
		}

		protected override ObjectValue[] OnGetChildren(ObjectPath path, int index, int count, CorEvaluationContext context)
		{
			// A null reference has nothing to expand, so the array is always empty.
			return Array.Empty<ObjectValue>();
		}
	}
}
