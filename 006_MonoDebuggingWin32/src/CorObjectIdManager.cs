/*
 * Lets the user attach labelled IDs to heap objects while debugging on CorDebug. Making an ID
 * creates a handle for the referenced object, indexes it by the object's address, and stores the
 * label per handle. Looking up an ID dereferences a displayed value to its address and then
 * follows those two maps. RefreshHandles rebuilds the address index from the handles, and
 * DisposeHandle is the only place a handle leaves the handle list and the label map.
 */
using System;
using System.Collections.Generic;
using JetBrains.Diagnostics;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
// ReSharper disable AccessToDisposedClosure
#pragma warning disable 618

namespace Mono.Debugging.Win32
{
    [DebuggerSessionComponent(typeof(CorDebuggerType))]
    public class CorObjectIdManager : ObjectIdManager<CorEvaluationContext, ICorDebugType, ICorValue>
    {
        /// <summary>
        /// Maps an object address to its handle, keyed by the address seen when the handle was made
        /// or last refreshed.
        /// </summary>
        private readonly Dictionary<ulong, ICorDebugHandleValue> myAddressesToHandles = new Dictionary<ulong, ICorDebugHandleValue>();
        /// <summary>
        /// Holds labels only for handles that were created with a non-null name.
        /// </summary>
        private readonly Dictionary<ICorDebugHandleValue, string> myHandlesToLabels = new Dictionary<ICorDebugHandleValue, string>(); 
        /// <summary>
        /// All handles this manager still owns; RefreshHandles rebuilds the address map from this
        /// list.
        /// </summary>
        private readonly List<ICorDebugHandleValue> myHandles = new List<ICorDebugHandleValue>();

        public CorObjectIdManager(ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Processes incoming object value, which has 'Purpose' flag set to MakeReferenceable.
        /// Returns user variable reference created from ICorDebugValue processed
        /// </summary>
        protected override UserVariableReference<CorEvaluationContext, ICorDebugType, ICorValue> OnMakeObjectId(ObjectValue objectValue, string name)
        {
            // Values that cannot be resolved to a CorDebug value produce no ID, and neither do
            // non-reference values, for which GetHandle returns null.
            var corValueRef = GetCorValRefByObjectValue(objectValue);
            
            if (corValueRef?.Value == null) return null;
            
            // If the object already has a handle at its address, that handle is reused and the new
            // name is not recorded as its label.
            var handle = GetHandle(corValueRef.Value, name, false) ;

            if (handle == null) return null;

            var ctx = objectValue.Source.Context;
            // The reference takes the exact type of the handle, and its value wraps the handle
            // rather than the original reference.
            var reference = new CorUserVariableReference(Adaptor, (CorEvaluationContext) ctx, name, CorValueExtensionsShared.GetExactType(handle));

            reference.Value = SimpleCorValue.Create(handle);

            return reference;
        }

        /// <summary>
        /// Dispose object value handle
        /// </summary>
        protected override void OnRemoveObjectId(ObjectValue objectValue)
        {
            // Removal mirrors creation: the value is dereferenced to its address, and the handle
            // found there is disposed and unindexed. Values that are not references, that fail to
            // dereference, or that have no handle at their address are ignored.
            var corValueRef = GetCorValRefByObjectValue(objectValue);
            
            if (corValueRef?.Value == null) return;
            
            var referenceValue = corValueRef.Value.QI<ICorDebugReferenceValue>();
            
            if (referenceValue == null) return;
            
            if (!referenceValue.Dereference(out var val).IsSuccessful()) return;

            val.GetAddress(out var qwAddress).AssertSucceeded("val.GetAddress(&qwAddress)");
            
            if (!myAddressesToHandles.ContainsKey(qwAddress)) return;

            var handle = myAddressesToHandles[qwAddress];

            DisposeHandle(handle);
            
            myAddressesToHandles.Remove(qwAddress);
        }

        /// <summary>
        /// Returns label for the object value
        /// </summary>
        protected override string OnGetObjectId(ObjectValue value)
        {
            // With no labels at all, no displayed value can have an ID, so the lookup skips
            // dereferencing.
            if (myHandlesToLabels.IsEmpty()) return null;

            var corValRef = GetCorValRefByObjectValue(value);
            var referenceValue = corValRef?.Value.QI<ICorDebugReferenceValue>();
            
            if (referenceValue == null || referenceValue.IsNull()) return null;

            var val = referenceValue.Dereference();
            
            val.GetAddress(out var address).AssertSucceeded("val.GetAddress(out address)");
            
            if (!myAddressesToHandles.ContainsKey(address)) return null;

            var handle = myAddressesToHandles[address];
            // A handle that was made without a name has no label, so it reports no ID.
            if (!myHandlesToLabels.ContainsKey(handle)) return null;

            return myHandlesToLabels[handle];
        }

        /// <summary>
        /// Extracts ICorDebugValue stored in ObjectValue or tries to get element 
        /// from ArrayElementGroup<CorEvaluationCorEvaluationContext> source
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        private ICorValue GetCorValRefByObjectValue(ObjectValue objectValue)
        {
            var source = objectValue.Source;
            
            // Array elements are resolved from their display name: "[3]" is trimmed to "3" and
            // passed to GetElement. A failure there surfaces as an ArgumentException that names
            // the selected object.
            if (source is ArrayElementGroup<CorEvaluationContext, ICorDebugType, ICorValue> arrayElementGroup)
            {
                if(arrayElementGroup.IsRange) return null;//Arrays with expressions as indexes are temporary unavailable 

                try
                {
                    var trimmedName = objectValue.Name.TrimStart('[').TrimEnd(']');
                   
                    return arrayElementGroup.GetElement(trimmedName);
                }
                catch (Exception e)
                {
                    Logger.Warn(e);
                    throw new ArgumentException($"Selected object '{objectValue.Name}' is not a valid target");
                }
            }

            // Any other kind of source yields null.
            if (!(source is ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> valueReference)) return null;

            return valueReference.Value;
        }

        /// <summary>
        /// Creates (optionally) NamedHandle with given value, if necessary and stores it in myHandles
        /// </summary>
        private ICorDebugHandleValue GetHandle(ICorDebugValue val, string handleLabel = null, bool isStrong = true)
        {
            // Handles are keyed by the dereferenced object's address, so while that address is in
            // the map, the object keeps a single handle.
            var refVal = val.QI<ICorDebugReferenceValue>();
            if (refVal == null) return null;
            
            var rawVal = refVal.Dereference();
            
            rawVal.GetAddress(out var qwAddress).AssertSucceeded("val.GetAddress(&qwAddress)");
            
            //Saves named handle if there were no such handle before
            if (!myAddressesToHandles.TryGetValue(qwAddress, out var handleVal))
            {
                var heapVal = rawVal.QIStrong<ICorDebugHeapValue2>();
                // isStrong selects a strong handle or a weak one that tracks resurrection;
                // OnMakeObjectId passes false.
                var corDebugHandleType = isStrong ? CorDebugHandleType.HANDLE_STRONG : CorDebugHandleType.HANDLE_WEAK_TRACK_RESURRECTION;
                heapVal.CreateHandle(corDebugHandleType, out handleVal).AssertSucceeded("heapVal.CreateHandle (handleType, out handleVal)");

                myAddressesToHandles.Add(qwAddress, handleVal);
                myHandles.Add(handleVal);

                if (handleLabel != null)
                {
                    myHandlesToLabels.Add(handleVal, handleLabel);
                }
            }

            return handleVal;
        }

        /// <summary>
        /// Clears the address map and refills it from the address each handle dereferences to now.
        /// Handles that fail are collected first and disposed after the loop, because DisposeHandle
        /// removes them from myHandles, the list being iterated.
        /// </summary>
        public override void RefreshHandles()
        {
            myAddressesToHandles.Clear();

            var invalidHandles = new List<ICorDebugHandleValue>();

            foreach (var handle in myHandles)
            {
                try
                {
                    var referenceValue = handle.Dereference();
                    referenceValue.GetAddress(out var handleAddress).AssertSucceeded("referenceValue.GetAddress(&handleAddress)");
                    
                    myAddressesToHandles.Add(handleAddress, handle); 
                }
                catch (Exception e)
                {
                    Logger.Warn(e);
                    invalidHandles.Add(handle);
                }
            }

            foreach (var invalidHandle in invalidHandles)
            {
                DisposeHandle(invalidHandle);
            }
        }

        /// <summary>
        /// Simple wrapper for ICorDebugHandleValue.Dispose() that assures that handle disposal succeeds
        /// </summary>
        private void DisposeHandle(ICorDebugHandleValue handle)
        {
            // The label and list entries go before the disposal call, so even a failed Dispose
            // drops the handle from this manager. Callers handle the address map entry themselves.
            myHandlesToLabels.Remove(handle);
            myHandles.Remove(handle);
            try
            {
                handle.Dispose().AssertSucceeded("handle.Dispose()");
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to dispose handle");
            }
        }

        /// <summary>
        /// Object IDs are always offered for this debugger type.
        /// </summary>
        public override bool CanMakeObjectIds => true;
    }
}
