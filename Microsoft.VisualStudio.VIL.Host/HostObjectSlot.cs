/*
 * Presents a live host object to the interpreter as a slot, answering type, field, array-element
 * and reflection queries by reading the real object and converting results with HostAdapter. Field
 * and element values become slots through the shared HostObjectSlotFactory on first access and are
 * cached, so later reads return the same slot; writes replace only the cached slot and leave the
 * host object unchanged. Reference-typed fields and elements whose slot holds a value type are
 * boxed before caching. The type, method, field, property, module and parameter queries throw
 * HostObjectConversionException when the wrapped object is the wrong kind or cannot be mapped.
 */
namespace HostObjectSlot
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Reflection.Adds;
	using System.Security.Permissions;
	using Microsoft.VisualStudio.Debugger.Metadata;
	using Ilrun;

	/// <summary>
	/// HostObjectSlot wraps LMR calls into a call to the consuming assembly (the host)
	/// </summary>
	internal class HostObjectSlot : DefaultSlot
	{
		/// <summary>
		/// The wrapped host object; it is never reassigned after construction.
		/// </summary>
		private object m_hostObject;
		private Microsoft.VisualStudio.Debugger.Metadata.Type m_type;
		/// <summary>
		/// Per-field slot cache, created only for non-array objects and guarded by m_fieldsLock.
		/// </summary>
		private Dictionary<Microsoft.VisualStudio.Debugger.Metadata.FieldInfo, Slot> m_fields;
		/// <summary>
		/// Flat element cache, created only for arrays, with one entry per element in the order
		/// produced by GetIndex; null entries have not been read yet.
		/// </summary>
		private Slot[] m_arrayElements;
		private HostObjectSlotFactory m_factory;
		/// <summary>
		/// Set by the CapturedStackTrace setter; once non-null, it replaces the trace built from
		/// the host exception.
		/// </summary>
		private ExceptionStackTrace m_savedStackTrace = null;
		private readonly object m_fieldsLock;


		/// <summary>
		/// The LMR type is resolved once here, and exactly one of the two caches is allocated
		/// depending on whether the object is an array.
		/// </summary>
		internal HostObjectSlot(HostObjectSlotFactory factory, object hostObject) : base(factory.Host)
		{
			m_type = HostAdapter.GetLmrTypeFromHostType(factory.Universe, hostObject.GetType());
			m_factory = factory;
			m_hostObject = hostObject;
			m_fieldsLock = new object();

			if (hostObject is System.Array)
			{
				System.Array array = (System.Array) hostObject;
				// The element count is the product of all dimension lengths. For example, a 2x3
				// array gives 6 cache slots, and any zero-length dimension gives 0.
				int length = 1;

				for (int rankIndex = 0; rankIndex < array.Rank; rankIndex++)
				{
					int dimensionLength = array.GetLength(rankIndex);
					length *= dimensionLength;
				}

				m_arrayElements = new Slot[length];
			}
			else
			{
				m_fields = new Dictionary<Microsoft.VisualStudio.Debugger.Metadata.FieldInfo, Slot>();
			}
		}


		public override string ToString()
		{
			return "Host object: " + m_type;
		}
		
		
		public override Slot GetField(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
		{
			// Arrays have no cached fields, so field access falls back to the default slot
			// behaviour.
			if (m_type.IsArray)
			{
				return base.GetField(field);
			}

			Slot fieldSlot;

			lock (m_fieldsLock)
			{
				// On a cache miss the value is read from the host field by reflection, so each
				// field is fetched from the host at most once.
				if (!m_fields.TryGetValue(field, out fieldSlot))
				{
					System.Reflection.FieldInfo hostField = HostAdapter.GetHostFieldFromLmrField(field);
					object fieldValue = hostField.GetValue(m_hostObject);

					fieldSlot = m_factory.GetSlotForObject(fieldValue, field.FieldType);

					// The factory may already have boxed the slot, and the IsBox check keeps it
					// from being boxed a second time.
					if (!fieldSlot.IsBox && !field.FieldType.IsValueType && fieldSlot.GetTypeX().IsValueType)
					{
						// We want to box the result, since the consumer wants a heap object
						fieldSlot = Utility.Box(null, fieldSlot);
					}

					m_fields.Add(field, fieldSlot);
				}
			}

			return fieldSlot;
		}


		public override Slot GetFieldAddress(FieldInfo field)
		{
			if (m_type.IsArray)
			{
				return base.GetFieldAddress(field);
			}

			// The address slot refers back to this slot and field, so reads and writes through it
			// go through GetField and SetField.
			return new FieldAddressSlot(this, field);
		}


		public override int[] GetLowerBounds()
		{
			if (m_type.IsArray)
			{
				Array array = (Array) m_hostObject;
				int[] res = new int[array.Rank];

				for (int j = 0; j < array.Rank; j++)
				{
					res[j] = array.GetLowerBound(j);
				}

				return res;
			}

			return base.GetLowerBounds();
		}


		public override int[] GetDimensions()
		{
			if (m_type.IsArray)
			{
				Array array = (Array) m_hostObject;
				int[] res = new int[array.Rank];
				
				for (int j = 0; j < array.Rank; j++)
				{
					res[j] = array.GetLength(j);
				}
				
				return res;
			}

			return base.GetDimensions();
		}


		/// <summary>
		/// The new value goes only into the field cache. Later GetField calls return it, but the
		/// host object's own field keeps its old value.
		/// </summary>
		public override void SetField(Slot value, FieldInfo field)
		{
			if (m_type.IsArray)
			{
				base.SetField(value, field);
			}
			else
			{
				lock (m_fieldsLock)
				{
					m_fields[field] = value;
				}
			}
		}


		public override int GetArrayLength()
		{
			if (m_type.IsArray)
			{
				// This uses the length computed in the constructor, which is the total count
				// across all dimensions.
				return m_arrayElements.Length;
			}

			return base.GetArrayLength();
		}


		public override Slot GetElement(int index)
		{
			// A single index is treated as a one-dimensional index array, so lower bounds are
			// still applied through GetIndex.
			return GetElement(new int[] { index });
		}
		
		
		public override Slot GetElement(int[] index)
		{
			if (m_type.IsArray)
			{
				int i = GetIndex(index);
				// The element cache is read and filled without taking a lock.
				Slot arrayElement = m_arrayElements[i];

				if (arrayElement == null)
				{
					// The host read uses the original indices rather than the flattened position.
					object obj = ((Array)m_hostObject).GetValue(index);
					arrayElement = m_factory.GetSlotForObject(obj, m_type.GetElementType());

					if (!m_type.GetElementType().IsValueType && arrayElement.GetTypeX().IsValueType)
					{
						// We want to box the result, since the consumer wants a heap object
						arrayElement = Utility.Box(null, arrayElement);
					}

					m_arrayElements[i] = arrayElement;
				}

				return arrayElement;
			}

			return base.GetElement(index);
		}


		public override Slot GetElementAddress(int index)
		{
			if (m_type.IsArray)
			{
				return new ArrayElementAddressSlot(this, index);
			}

			return base.GetElementAddress(index);
		}


		public override Slot GetElementAddress(int[] indices)
		{
			if (m_type.IsArray)
			{
				return new MDArrayElementAddressSlot(this, indices);
			}

			return base.GetElementAddress(indices);
		}


		/// <summary>
		/// Flattens multi-dimensional indices in row-major order, with the last index varying
		/// fastest. For dims [2,3], lower bounds [0,0] and indices [1,2], the loop gives 2 and then
		/// 2+1*3, so the result is 5.
		/// </summary>
		private int GetIndex(int[] indices)
		{
			int[] lbs = GetLowerBounds();
			int[] dims = GetDimensions();
			System.Array theArray = (Array) m_hostObject;
			int i = 0;
			int stride = 1;

			for (int j = indices.Length - 1; j >= 0; j--)
			{
				int offset = indices[j] - lbs[j];
				i += stride * offset;
				stride *= dims[j];
			}

			return i;
		}
		
		
		/// <summary>
		/// Element stores are flattened and then go only into the element cache, as with SetField.
		/// </summary>
		public override void StoreElement(int[] indices, Slot value)
		{
			int index = this.GetIndex(indices);

			this.StoreElement(index, value);
		}


		public override void StoreElement(int index, Slot value)
		{
			if (m_type.IsArray)
			{
				m_arrayElements[index] = value;
			}
			else
			{
				base.StoreElement(index, value);
			}
		}


		/// <summary>
		/// This works only when the wrapped object is itself a System.Type; any other object
		/// throws.
		/// </summary>
		public override Microsoft.VisualStudio.Debugger.Metadata.Type GetTypeWorker()
		{
			if (m_hostObject is System.Type)
			{
				return HostAdapter.GetLmrTypeFromHostType(TypeUniverse, (System.Type) m_hostObject);
			}

			throw new HostObjectConversionException("Unable to convert host object to System.Type slot" + m_hostObject.ToString());
		}


		public override Microsoft.VisualStudio.Debugger.Metadata.Assembly GetAssemblyWorker()
		{
			if (m_hostObject is System.Reflection.Assembly)
			{
				return HostAdapter.GetLmrAssemblyFromHostAssembly(TypeUniverse, (System.Reflection.Assembly) m_hostObject);
			}

			// A non-assembly object yields null rather than an exception.
			return null;
		}


		/// <summary>
		/// For a non-delegate this falls back to the base behaviour, whereas GetMethodWorker
		/// throws.
		/// </summary>
		public override MethodBase GetMethodOfDelegate()
		{
			System.Delegate hostDelegate = m_hostObject as System.Delegate;

			if (hostDelegate == null)
			{
				return base.GetMethodOfDelegate();
			}

			return HostAdapter.GetLmrMethodBaseFromHostMethodBase(TypeUniverse, hostDelegate.Method);
		}


		public override MethodBase GetMethodWorker()
		{
			return GetMethodBase(m_hostObject);
		}


		private MethodBase GetMethodBase(object possibleMethodBase)
		{
			System.Reflection.MethodBase mb = possibleMethodBase as System.Reflection.MethodBase;

			if (mb == null)
			{
				throw new HostObjectConversionException("Slot expected to be a method (reflection), but is not one.");
			}

			MethodBase answer = HostAdapter.GetLmrMethodBaseFromHostMethodBase(TypeUniverse, mb);

			// The object is a reflection method, but HostAdapter found no matching LMR method.
			if (answer == null)
			{
				throw new HostObjectConversionException("Slot expected to be convertable to a LMR method base, but could not be (likely the signature was not found in the module expected.)");
			}
		   
			return answer;
		}
		
		
		public override FieldInfo GetFieldWorker()
		{
			System.Reflection.FieldInfo hostField = m_hostObject as System.Reflection.FieldInfo;

			if (hostField == null)
			{
				throw new HostObjectConversionException("Slot expected to be a field (reflection), but is not one.");
			}

			FieldInfo field = HostAdapter.GetLmrFieldInfoFromHostFieldInfo(m_factory.Universe, hostField);

			if (field == null)
			{
				throw new HostObjectConversionException(("Unable to locate field " + hostField));
			}
			
			return field;
		}
		
		
		public override PropertyInfo GetPropertyWorker()
		{
			System.Reflection.PropertyInfo hostProperty = m_hostObject as System.Reflection.PropertyInfo;

			if (hostProperty == null)
			{
				throw new HostObjectConversionException("Slot expected to be a PropertyInfo (reflection), but is not one.");
			}

			PropertyInfo property = HostAdapter.GetLmrPropertyInfoFromHostPropertyInfo(m_factory.Universe, hostProperty);

			if (property == null)
			{
				throw new HostObjectConversionException(String.Format("Could not locate property {0} in type {1}", hostProperty.Name, hostProperty.DeclaringType));
			}

			return property;
		}
		
		
		public override Microsoft.VisualStudio.Debugger.Metadata.Module GetModuleWorker()
		{
			System.Reflection.Module hostModule = m_hostObject as System.Reflection.Module;

			if (hostModule == null)
			{
				throw new HostObjectConversionException("Slot expected to be a Module (reflection), but is not one.");
			}

			Microsoft.VisualStudio.Debugger.Metadata.Module module = HostAdapter.GetLmrModuleFromHostModule(m_factory.Universe, hostModule);

			if (module == null)
			{
				throw new HostObjectConversionException("Could not locate module " + hostModule.Name);
			}

			return module;
		}
		
		
		public override ParameterInfo GetParameterWorker()
		{
			System.Reflection.ParameterInfo hostParameter = m_hostObject as System.Reflection.ParameterInfo;
				
			if (hostParameter == null)
			{
				throw new HostObjectConversionException("Slot expected to be a ParameterInfo (reflection), but is not one.");
			}
			
			ParameterInfo parameter = HostAdapter.GetLmrParameterFromHostParameter(m_factory.Universe, hostParameter);
			
			if (parameter == null)
			{
				throw new HostObjectConversionException("Unable to resolve property info");
			}
			
			return parameter;
		}

		
		public override Slot GetTargetObjectOfDelegate()
		{
			System.Delegate hostDelegate = m_hostObject as System.Delegate;

			if (hostDelegate == null)
			{
				return base.GetTargetObjectOfDelegate();
			}

			object target = hostDelegate.Target;

			// A null target gives the null slot, because the factory handles null. Passing no
			// expected type means the factory does not box the target.
			return m_factory.GetSlotForObject(target, null);
		}


		public override Microsoft.VisualStudio.Debugger.Metadata.Type GetTypeX()
		{
			return m_type;
		}


		/// <summary>
		/// Primitives expose the bytes of their value. Other types, except enums, use the default
		/// behaviour.
		/// </summary>
		public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
		{
			if (m_type.IsPrimitive)
			{
				Array.Copy(Utility.GetBytesForPrimitiveValue(m_hostObject), slotOffset, buffer, bufferOffset, length);
			}
			else if (m_type.IsEnum)
			{
				// An enum's only instance field holds its underlying value, so the bytes of that
				// field's value are copied.
				Array.Copy(Utility.GetBytesForPrimitiveValue(m_hostObject.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)[0].GetValue(m_hostObject)), slotOffset, buffer, bufferOffset, length);
			}
			else
			{
				base.GetBytes(buffer, bufferOffset, slotOffset, length);
			}
		}


		internal override ExceptionStackTrace CapturedStackTrace
		{
			get
			{
				// The trace stored by the setter takes precedence. A trace built from the host is
				// not cached and is rebuilt on every get.
				if (m_savedStackTrace != null)
				{
					return m_savedStackTrace;
				}


				if (!(m_hostObject is Exception ex))
				{
					throw new AssertedInterpreterExecutionException("Why are we trying to get the stack trace of a non-exception object");
				}

				// Passing false means the trace is captured without file and line information.
				var stackTrace = new StackTrace(ex, false);
				List<ExceptionStackFrame> convertedStackFrames = new List<ExceptionStackFrame>(stackTrace.FrameCount);

				for (var frameIndex = 0; frameIndex < stackTrace.FrameCount; frameIndex++)
				{
					StackFrame hostFrame = stackTrace.GetFrame(frameIndex);
					bool isILFrame = false;

					System.Reflection.MethodBase hostMethod = hostFrame.GetMethod();
					Microsoft.VisualStudio.Debugger.Metadata.MethodBase lmrMethod;
					// Frames whose method cannot be mapped into the LMR universe are dropped, so
					// the result can have fewer frames than the host trace.
					try
					{
						lmrMethod = HostAdapter.GetLmrMethodBaseFromHostMethodBase(TypeUniverse, hostMethod);
					}
					catch (InvalidOperationException)
					{
						// We could be calling a dynamic (no method body) method.  We simply cannot support this, so we'll
						// just skip the method.
						continue;
					}
					catch (Exception)
					{
						continue;
					}

					convertedStackFrames.Add(new ExceptionStackFrame(lmrMethod, hostFrame.GetILOffset(), isILFrame, 0, null));
				}


				return new ExceptionStackTrace(convertedStackFrames.ToArray());
			}


			// Both trace string fields are set to null in the field cache, and the supplied trace
			// is kept so the getter returns it from then on.
			set
			{
				var exceptionType = TypeUniverse.GetKnownType(KnownType.Exception);
				var accessFlags = BindingFlags.NonPublic | BindingFlags.Instance;
				var stackTrace = exceptionType.GetField("_stackTraceString", accessFlags);
				var remoteStackTrace = exceptionType.GetField("_remoteStackTraceString", accessFlags);
				var nullStackTrace = Utility.GetSlotForNull(m_factory.Host.SlotFactory);

				this.SetField(nullStackTrace, stackTrace);
				this.SetField(nullStackTrace, remoteStackTrace);

				m_savedStackTrace = value;
			}
		}


		internal object HostObject
		{
			get
			{
				return m_hostObject;
			}
		}
	}
}
