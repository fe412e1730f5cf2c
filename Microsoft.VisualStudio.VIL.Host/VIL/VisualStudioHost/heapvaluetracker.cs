using System;
using System.Collections.Generic;
using Ilrun;
using Microsoft.VisualStudio.VIL.DebuggerHost;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    internal class HeapValueTracker : ITargetContinueNotifyClient
    {
        public HeapValueTracker(GlobalContext context)
        {
            m_context = context;
        }

        public void OnDebugTargetContinue()
        {
            // Invalidate the map from address to ids since the value might
            // no longer be valid anymore. Specifically this could happen if
            // one of the referenced objects is moved.
            m_addressToIdMap = null;
        }

        public int TrackValue(ICorHeapValue heapValue)
        {
            EnsureInitialized();
            var id = m_nextValueId++;
            if (m_isMinidump)
            {
                // If this is a minidump, just store the object itself directly
                m_minidumpHeapValues.Add(id, heapValue);
            }
            else
            {
                // If this is a live process, we create a weak handle on the value
                // and track the value on the native side.
                var handle = heapValue.CreateHandle(CorDebugHandleType.HANDLE_WEAK_TRACK_RESURRECTION);
                m_trackingHandles.Add(id, handle);
            }
            // If we have a valid address map, add a new entry
            if (m_addressToIdMap != null)
            {
                m_addressToIdMap.Add(heapValue.Address, id);
            }
            return id;
        }

        public void ForgetValue(int valueId)
        {
            EnsureInitialized();

            if (m_isMinidump)
            {
                // Remove value from minidump values table
                var value = GetValue(valueId);
                if (value != null)
                {
                    // Depending on whether an object if free-threaded, we might have
                    // stored it directly into the hash table (meaning it doesn't have
                    // a proper address). Handle that case by only removing the item
                    // if it has a valid address.
                    ulong address;
                    if ((int)((CorValue)value).TryGetAddress(out address) != unchecked((int)0x8013134F))
                    {
                        m_addressToIdMap.Remove(value.Address);
                    }
                    m_minidumpHeapValues.Remove(valueId);
                }
            }
            else
            {
                // Remove Cor handle
                ICorHandleValue handleValue;
                if (m_trackingHandles.TryGetValue(valueId, out handleValue))
                {
                    // Remove tracking immediately
                    m_trackingHandles.Remove(valueId);

                    // Remove from address map if applicable
                    if (m_addressToIdMap != null)
                    {
                        var heapValue = TryGetHeapValue(handleValue);
                        if (heapValue != null)
                        {
                            m_addressToIdMap.Remove(heapValue.Address);
                        }
                    }

                    // Dispose remote handle
                    handleValue.Dispose();
                }
            }
        }

        public ICorHeapValue GetValue(int valueId)
        {
            EnsureInitialized();

            if (m_isMinidump)
            {
                // Return minidump values table value
                ICorHeapValue heapValue;
                if (m_minidumpHeapValues.TryGetValue(valueId, out heapValue))
                {
                    return heapValue;
                }
            }
            else
            {
                ICorHandleValue handle;
                if (m_trackingHandles.TryGetValue(valueId, out handle))
                {
                    return TryGetHeapValue(handle);
                }
            }
            return null;
        }

        public int GetValueId(ICorHeapValue heapValue)
        {
            EnsureInitialized();

            // Construct a map of addresses to ids if we need to
            if (m_addressToIdMap == null)
            {
                EnsureNotifyOnContinue();
                // Construct map
                List<int> invalidTrackingItems = null;
                m_addressToIdMap = new Dictionary<UInt64, int>();
                foreach (var entry in m_trackingHandles)
                {
                    // Attempt to dereference handle
                    var entryHeapValue = TryGetHeapValue(entry.Value);
                    if (entryHeapValue != null)
                    {
                        // Add entry
                        m_addressToIdMap[entryHeapValue.Address] = entry.Key;
                    }
                    else
                    {
                        // Object has been released by runtime but we still hold a dangling handle
                        // to it. Queue for removal and skip.
                        if (invalidTrackingItems == null)
                        {
                            invalidTrackingItems = new List<int>();
                        }
                        invalidTrackingItems.Add(entry.Key);
                        entry.Value.Dispose();
                    }
                }

                // Remove all invalid items
                if (invalidTrackingItems != null)
                {
                    foreach (int invalidEntryId in invalidTrackingItems)
                    {
                        m_trackingHandles.Remove(invalidEntryId);
                    }
                }
            }

            int result = 0;
            if (m_addressToIdMap.TryGetValue(heapValue.Address, out result))
            {
                return result;
            }

            return 0;
        }

        public int GetOrCreateValueId(ICorHeapValue heapValue)
        {
            int result = GetValueId(heapValue);
            if (result == 0)
            {
                result = TrackValue(heapValue);
            }

            return result;
        }

        private void EnsureInitialized()
        {
            if (!m_isInitialized)
            {
                if (!m_context.IsMinidumpDebugging)
                {
                    m_trackingHandles = new Dictionary<int, ICorHandleValue>();
                }
                else
                {
                    m_minidumpHeapValues = new Dictionary<int, ICorHeapValue>();
                    m_addressToIdMap = new Dictionary<ulong, int>();
                    m_isMinidump = true;
                }

                m_isInitialized = true;
            }
        }

        private void EnsureNotifyOnContinue()
        {
            if (!m_isNotifiedOnContinue)
            {
                m_context.NotifyOnAllContinues(this);
                m_isNotifiedOnContinue = true;
            }
        }

        private static ICorHeapValue TryGetHeapValue(ICorHandleValue handle)
        {
            ICorValue value;
            if (handle.TryDereference(out value) == HResult.OK)
            {
                return value.CastToHeapValue();
            }
            return null;
        }

        private Dictionary<int, ICorHandleValue> m_trackingHandles;
        private Dictionary<int, ICorHeapValue> m_minidumpHeapValues;
        private Dictionary<UInt64, int> m_addressToIdMap;
        private GlobalContext m_context;
        private int m_nextValueId = 1;
        private bool m_isInitialized;
        private bool m_isNotifiedOnContinue;
        private bool m_isMinidump;
    }
}
