namespace HostObjectSlot
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Reflection.Adds;
	using System.Runtime.CompilerServices;
	using System.Security.Permissions;

	using Microsoft.VisualStudio.Debugger.Metadata;
	using Ilrun;

	/// <summary>
	/// VirtualMachine has create slot methods that takes in a host type and value.  These methods check if the
	/// value is in fact a System.Object or a System.Assemblys, System.Delegate, etc.  If so, it creates a slot
	/// that will translate LMR inquaries to System inquaries.  It keeps an identity cache of host objects it has
	/// already seen to avoid creating duplicate slots.
	/// </summary>
	internal class HostObjectSlotFactory
	{
		private class IdentityEqualityComparer : IEqualityComparer<object>
		{
			bool IEqualityComparer<object>.Equals(object x, object y)
			{
				return x == y;
			}


			int IEqualityComparer<object>.GetHashCode(object obj)
			{
				return RuntimeHelpers.GetHashCode(obj);
			}
		}


		private IHost m_host;
		private Dictionary<object, Slot> m_identityDictionary = new Dictionary<object, Slot>(new HostObjectSlotFactory.IdentityEqualityComparer());


		public HostObjectSlotFactory(IHost host)
		{
			m_host = host;
		}


		internal ITypeUniverse Universe
		{
			get
			{
				return m_host.TypeUniverse;
			}
		}


		internal IHost Host
		{
			get
			{
				return m_host;
			}
		}


		private object IdentityDictionaryLock
		{
			get
			{
				return ((System.Collections.ICollection)m_identityDictionary).SyncRoot;
			}
		}

		
		private Slot RegisterObject(object hostObject, Slot slot)
		{
			lock (IdentityDictionaryLock)
			{
				if (m_identityDictionary.TryGetValue(hostObject, out Slot newSlot))
				{
					// We raced and lost, return the prev slot that we got interupted by
					return newSlot;
				}
				
				m_identityDictionary.Add(hostObject, slot);
				return slot;
			}
		}
		
		
		public unsafe Slot GetSlotForObject(object hostObject, Microsoft.VisualStudio.Debugger.Metadata.Type type)
		{
			if (hostObject == null)
			{
				return Utility.GetSlotForNull(m_host.SlotFactory);
			}

			Slot answer;
			var objectType = hostObject.GetType();

			if (objectType.IsPrimitive || objectType == typeof(string))
			{
				answer = Utility.GetSlotForObject(m_host.SlotFactory, hostObject);
			}
			else
			{
				lock (IdentityDictionaryLock)
				{
					if (!m_identityDictionary.TryGetValue(hostObject, out answer))
					{
						if (hostObject != null && type != null && type.IsPointer)
						{
							var ptrVal = System.Reflection.Pointer.Unbox(hostObject);

							answer = new HostPointerSlot((nint)ptrVal, type, this);
						}
						else
						{
							answer = new HostObjectSlot(this, hostObject);
							answer = RegisterObject(hostObject, answer);
						}
					}
				}
			}

			if (hostObject != null && type != null && !type.IsPointer && !type.IsValueType && answer.GetTypeX().IsValueType)
			{
				// We want to box the result, since the consumer wants a heap object
				answer = Utility.Box(null, answer);
			}

			return answer;
		}


		[System.Diagnostics.Conditional("DEBUG")]
		private static void AssertIsBoxedHostPointerOfType(object hostObject, Microsoft.VisualStudio.Debugger.Metadata.Type type)
		{
			try
			{
				var hostType = hostObject.GetType().GetField("_ptrType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(hostObject);
			}
			catch (System.Exception)
			{ }
		}


		internal Slot GetSlotForInteger(int getSlotFor)
		{
			return Utility.GetSlotForInteger(m_host.SlotFactory, getSlotFor);
		}
    }
}
