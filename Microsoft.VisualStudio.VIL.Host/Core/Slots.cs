/*
 * Defines the slot kinds the interpreter uses for the values it holds. Each concrete slot reports
 * its universe type through GetTypeX. DefaultSlot answers every typed accessor with Illegal, and
 * each subclass overrides only what its kind supports: primitives, interpreter-built objects and
 * arrays, real host objects, boxes, addresses, string pointers, runtime handles, delegates and app
 * domains. Address slots reach their target through LoadIndirect and StoreIndirect, so field
 * access through an address is forwarded to the slot it points at. PinForHost and GetHostDelegate
 * hand interpreted data to host reflection; the release actions that PinForHost adds must be run
 * by the caller once the host call is done.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// The base of the interpreter's slots: every operation is illegal until a slot type allows it.
    /// </summary>
    internal abstract class DefaultSlot : Slot
    {
        private readonly IHost m_host;

        protected DefaultSlot(IHost host)
        {
            m_host = host;
        }

        public override IHost Host
        {
            get { return m_host; }
        }

        /// <summary>
        /// Hard cast, so this property throws InvalidCastException for any IHost that is not a
        /// DefaultHost; GetObjectLayout uses a soft cast instead and falls back when the cast
        /// fails.
        /// </summary>
        internal DefaultHost DefaultHost
        {
            get { return (DefaultHost)m_host; }
        }

        /// <summary>
        /// Cached layout, made on the first GetObjectLayout call and never reset, so a slot's
        /// layout is fixed once computed.
        /// </summary>
        private IObjectLayout m_layout;

        /// <summary>
        /// Whether the layout of this slot was computed already (it is kept once made).
        /// </summary>
        protected bool HasLayoutBeenCreated
        {
            get { return m_layout != null; }
        }

        public override IObjectLayout GetObjectLayout()
        {
            // Computed once per slot. Under CLR native compilation the layout comes from the ClrNc
            // host service; for any other host, including one that is not a DefaultHost, a
            // DefaultObjectLayout over the slot's type is used.
            if (m_layout == null)
            {
                var host = Host as DefaultHost;
                m_layout = host != null && host.IsClrNativeCompilation()
                    ? host.GetClrNcHostService().GetObjectLayout(GetTypeX())
                    : new DefaultObjectLayout(GetTypeX());
            }
            return m_layout;
        }

        public override IObjectLayout GetArrayElementLayout()
        {
            // Not cached, unlike GetObjectLayout: each call builds a new layout for the element
            // type of this slot's type.
            return new DefaultObjectLayout(GetTypeX().GetElementType());
        }

        /// <summary>
        /// The slots this one holds (fields, elements, a boxed value...).
        /// </summary>
        /// <summary>
        /// Validates the slot before marshalling.
        /// </summary>
        protected virtual void AssertValidImpl()
        {
        }

        /// <summary>
        /// The default is an empty array. Slot kinds that hold other slots override this so that
        /// code walking the slot graph can reach them.
        /// </summary>
        internal virtual ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }

        /// <summary>
        /// By default no stack trace is kept: the getter returns null and the setter drops the
        /// value it is given.
        /// </summary>
        internal virtual ExceptionStackTrace CapturedStackTrace
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Lets a slot run a method called on it itself. With useInterpreter set, the call goes on
        /// to the hooks, the host and the interpreter.
        /// </summary>
        internal virtual Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            // By default the slot has no result of its own and lets the call go on to the
            // interpreter.
            useInterpreter = true;
            return null;
        }

        internal virtual Integer GetAsIntegerValue()
        {
            Illegal();
            return null;
        }

        /// <summary>
        /// Reads this slot as a primitive, finds the built-in type for the requested element type,
        /// converts the boxed value with ConvertUnchecked, and wraps the result in a new slot
        /// through the slot factory.
        /// </summary>
        public virtual Slot ConvertToInteger(CorElementType integerType)
        {
            PrimitiveValue value = SlotDecoder.GetAsPrimitive(this);
            PrimitiveType target = PrimitiveImpl.GetPrimitiveTypeFromTypeX(TypeUniverse.GetBuiltInType(integerType));
            return Utility.GetSlotForObject(SlotFactory, PrimitiveImpl.ConvertUnchecked(value.BoxedValue, target));
        }

        /// <summary>
        /// These typed accessors all call Illegal and then return null. Slot kinds that hold a
        /// string, type, member, module, parameter, assembly or delegate override the matching
        /// accessor.
        /// </summary>
        protected internal virtual string GetStringWorker()
        {
            Illegal();
            return null;
        }

        public virtual Type GetTypeWorker()
        {
            Illegal();
            return null;
        }

        public virtual MethodBase GetMethodWorker()
        {
            Illegal();
            return null;
        }

        public virtual FieldInfo GetFieldWorker()
        {
            Illegal();
            return null;
        }

        public virtual PropertyInfo GetPropertyWorker()
        {
            Illegal();
            return null;
        }

        public virtual Module GetModuleWorker()
        {
            Illegal();
            return null;
        }

        public virtual ParameterInfo GetParameterWorker()
        {
            Illegal();
            return null;
        }

        public virtual Assembly GetAssemblyWorker()
        {
            Illegal();
            return null;
        }

        public virtual MethodBase GetMethodOfDelegate()
        {
            Illegal();
            return null;
        }

        public virtual Slot GetTargetObjectOfDelegate()
        {
            Illegal();
            return null;
        }

        /// <summary>
        /// The identity hash of the slot object itself, not of any value it holds, so two slots
        /// with equal contents usually hash differently.
        /// </summary>
        public virtual int GetDefaultHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        /// <summary>
        /// By default the same instance is returned and nothing is copied. Slots that hold mutable
        /// value-type state override this.
        /// </summary>
        public override Slot MakeValueTypeCopy()
        {
            return this;
        }

        /// <summary>
        /// By default no conversion is made to the expected type, and the slot is passed on
        /// unchanged.
        /// </summary>
        internal override Slot TryAutoMarshal(Type expected)
        {
            return this;
        }

        public override string ToString()
        {
            // Doubled braces emit literal braces, giving text such as "PrimitiveSlot:
            // {System.Double}".
            return string.Format(CultureInfo.InvariantCulture, "{0}: {{{1}}}", GetType().Name, GetTypeX());
        }
    }

    /// <summary>
    /// Floating-point numbers and native integers.
    /// </summary>
    internal class PrimitiveSlot : DefaultSlot
    {
        private readonly PrimitiveValue m_value;
        private readonly Type m_type;

        internal PrimitiveSlot(PrimitiveValue value, IHost host)
            : base(host)
        {
            m_value = value;
            // The type is resolved once, from the value's primitive kind, through the built-in
            // types of the host's universe.
            m_type = host.TypeUniverse.GetBuiltInType(PrimitiveImpl.GetCorElementType(value.PrimType));
        }

        internal PrimitiveValue Value
        {
            get { return m_value; }
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            // Copies from the value's byte image. slotOffset indexes into that image, so
            // slotOffset plus length must fit inside it, or Array.Copy throws ArgumentException.
            Array.Copy(PrimitiveImpl.GetBytes(m_value), slotOffset, buffer, bufferOffset, length);
        }

        public override long GetAsPointerWorker()
        {
            // The unchecked cast keeps the raw bits instead of throwing when they don't fit a
            // signed long.
            return unchecked((long)PrimitiveImpl.GetRawBits(m_value.BoxedValue));
        }

        internal override Slot TryAutoMarshal(Type expected)
        {
            // A new converted slot is made only when the expected type maps to a primitive kind
            // other than this one. A non-primitive expected type, which maps to the Null kind, or
            // the same kind returns this slot. For example, a Single slot passed where a Double is
            // expected becomes a new Double slot and leaves this one unchanged.
            PrimitiveType primitiveType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(expected);
            if (primitiveType != PrimitiveKind.Null && primitiveType != m_value.PrimType)
            {
                return Utility.GetSlotForObject(SlotFactory, PrimitiveImpl.ConvertUnchecked(m_value.BoxedValue, primitiveType));
            }
            return this;
        }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }

    /// <summary>
    /// An object (or value type instance) built by the interpreter: its fields are slots.
    /// </summary>
    internal abstract class AbstractObjectSlot : DefaultSlot
    {
        private readonly Type m_type;
        /// <summary>
        /// Fields are stored only once they are read or written. The field is not readonly because
        /// MakeValueTypeCopy gives the copy its own dictionary.
        /// </summary>
        private Dictionary<FieldInfo, Slot> m_fields = new Dictionary<FieldInfo, Slot>();

        protected AbstractObjectSlot(Type type, IHost host)
            : base(host)
        {
            m_type = type;
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        /// <summary>
        /// Supplies the value of a field that was never written. GetField stores that value, so
        /// later reads see the same slot.
        /// </summary>
        protected abstract Slot GetUninitializedField(FieldInfo field);

        internal override ICollection<Slot> ChildSlots
        {
            // Holds only the fields read or written so far; fields never touched are not included.
            get { return m_fields.Values; }
        }

        public override Slot GetField(FieldInfo field)
        {
            Slot value;
            // The first read of a field stores its initial slot, so a value-type field read and
            // then changed through that slot keeps the change.
            if (!m_fields.TryGetValue(field, out value))
            {
                value = GetUninitializedField(field);
                m_fields[field] = value;
            }
            return value;
        }

        public override void SetField(Slot value, FieldInfo field)
        {
            m_fields[field] = value;
        }

        /// <summary>
        /// The address keeps this object and the field, so writes through it land in this object's
        /// dictionary and not in a copy.
        /// </summary>
        public override Slot GetFieldAddress(FieldInfo field)
        {
            return new FieldAddressSlot(this, field);
        }

        /// <summary>
        /// Reference types share the instance. A value type gets a shallow MemberwiseClone with a
        /// fresh dictionary; nested value-type fields are copied recursively, and reference fields
        /// stay shared. Without the new dictionary, the copy and the original would share the same
        /// field map.
        /// </summary>
        public override Slot MakeValueTypeCopy()
        {
            if (!m_type.IsValueType)
            {
                return this;
            }
            var copy = (AbstractObjectSlot)MemberwiseClone();
            copy.m_fields = new Dictionary<FieldInfo, Slot>();
            foreach (KeyValuePair<FieldInfo, Slot> pair in m_fields)
            {
                copy.m_fields.Add(pair.Key, pair.Value.IsValueType ? pair.Value.MakeValueTypeCopy() : pair.Value);
            }
            return copy;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Object: {{{0}}}", m_type);
        }
    }

    /// <summary>
    /// A real object of this process, seen by the interpreter through its universe type; the
    /// methods called on it run directly.
    /// </summary>
    internal class RealObjectSlot : DefaultSlot
    {
        private readonly object m_realObject;
        private readonly Type m_type;

        protected RealObjectSlot(IHost host, object realObject, Type type)
            : base(host)
        {
            m_realObject = realObject;
            m_type = type;
        }

        internal static RealObjectSlot Create(IHost host, object realObject)
        {
            // The type is taken from the object's runtime type, so realObject must not be null,
            // because GetType on null throws NullReferenceException.
            return new RealObjectSlot(host, realObject, GetUniverseType(host, realObject.GetType()));
        }

        /// <summary>
        /// The universe type of a host type; UnsupportedInterpreterOperationException when the
        /// universe has none.
        /// </summary>
        internal static Type GetUniverseType(IHost host, System.Type hostType)
        {
            Type type = null;
            // Any failure of the adapter other than an InterpreterException is swallowed and
            // treated as no type, so the caller sees a single
            // UnsupportedInterpreterOperationException. InterpreterExceptions pass through
            // unchanged.
            try
            {
                type = HostObjectSlot.HostAdapter.GetLmrTypeFromHostTypeHelper(host.TypeUniverse, hostType);
            }
            catch (Exception e) when (!(e is InterpreterException))
            {
            }
            if (type == null)
            {
                throw new UnsupportedInterpreterOperationException("No universe type for " + hostType);
            }
            return type;
        }

        internal object RealObject
        {
            get { return m_realObject; }
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        /// <summary>
        /// Reads the real field by host reflection and wraps the result in a new slot on each call.
        /// </summary>
        public override Slot GetField(FieldInfo field)
        {
            System.Reflection.FieldInfo hostField = HostObjectSlot.HostAdapter.GetHostFieldFromLmrField(field);
            return Utility.GetSlotForObject(SlotFactory, hostField.GetValue(m_realObject));
        }

        public override void SetField(Slot value, FieldInfo field)
        {
            object hostValue;
            // The value is written to the real object only when it can be turned into a host
            // object; otherwise the base SetField gets the call.
            if (SlotDecoder.TryGetAsHostObject(value, out hostValue))
            {
                HostObjectSlot.HostAdapter.GetHostFieldFromLmrField(field).SetValue(m_realObject, hostValue);
            }
            else
            {
                base.SetField(value, field);
            }
        }

        /// <summary>
        /// A real object serves as its own unboxed value, so this slot is returned.
        /// </summary>
        public override Slot GetUnboxValue()
        {
            return this;
        }

        public override Slot MakeValueTypeCopy()
        {
            // A value type's copy holds a copy of the host value (GetObjectValue copies a boxed value).
            return m_type.IsValueType
                ? new RealObjectSlot(Host, System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(m_realObject), m_type)
                : this;
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            // CanPassToHost is checked after the delegate arguments have been converted. When the
            // arguments can't go to the host but the method has no IL body, the call still goes to
            // the host below.
            useInterpreter = false;
            ((DefaultHost)virtualMachine.Host).ConvertDelegateArguments(virtualMachine, method, callArguments);
            if (!DefaultHost.CanPassToHost(method, callArguments) && DefaultHostUtility.GetMethodBodyNoThrow(method) != null)
            {
                // Objects the interpreter built can't reach the host method: its IL runs in the interpreter.
                useInterpreter = true;
                return null;
            }
            // Generic methods go through the reflection subsystem instead of the proxy marshaller.
            if (method.IsGenericMethod)
            {
                return ReflectionSubsystem.InvokeGenericMethod(virtualMachine, method, callArguments);
            }
            Slot ret = ProxyMarshaller.Execute(virtualMachine, method, callArguments);
            // A null result becomes the null slot, so callers on this path always get a slot back.
            return ret ?? Utility.GetSlotForNull(virtualMachine.SlotFactory);
        }

        /// <summary>
        /// Declared to return Slot so callers can write "return ThrowMethodNotHooked(method)"; it
        /// never returns normally.
        /// </summary>
        protected Slot ThrowMethodNotHooked(MethodBase method)
        {
            throw new MethodNotHookedException(method);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Real object: {0} {{{1}}}", m_realObject, m_type);
        }
    }

    /// <summary>
    /// A boxed value: reference semantics around a copy of the value.
    /// </summary>
    internal class BoxSlot : DefaultSlot
    {
        /// <summary>
        /// Field access, bytes and the integer view are all forwarded to this value, so the box and
        /// its value share the same state.
        /// </summary>
        private readonly Slot m_value;

        internal BoxSlot(Slot value)
            : base(value.Host)
        {
            m_value = value;
        }

        public override Type GetTypeX()
        {
            // Reports the boxed value's type, not an object type.
            return m_value.GetTypeX();
        }

        public override bool IsBox
        {
            get { return true; }
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new[] { m_value }; }
        }

        public override Slot GetUnboxValue()
        {
            return m_value;
        }

        internal override Integer GetAsIntegerValue()
        {
            // The cast assumes the boxed value is a DefaultSlot; any other Slot kind would throw
            // InvalidCastException.
            return ((DefaultSlot)m_value).GetAsIntegerValue();
        }

        public override Slot GetField(FieldInfo field)
        {
            return m_value.GetField(field);
        }

        public override void SetField(Slot value, FieldInfo field)
        {
            m_value.SetField(value, field);
        }

        public override Slot GetFieldAddress(FieldInfo field)
        {
            return m_value.GetFieldAddress(field);
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            m_value.GetBytes(buffer, bufferOffset, slotOffset, length);
        }

        internal override Slot TryAutoMarshal(Type expected)
        {
            // Unboxes only for a value-type, non-byref expected type and lets the inner value do
            // its own marshalling. For object, an interface or a byref, the box stays as it is.
            if (expected.IsValueType && !expected.IsByRef)
            {
                return m_value.TryAutoMarshal(expected);
            }
            return this;
        }

        public override string ToString()
        {
            return "Box: " + m_value;
        }
    }

    /// <summary>
    /// An array built by the interpreter (vectors and multi-dimensional arrays).
    /// </summary>
    internal class ArraySlot : DefaultSlot
    {
        private readonly Type m_type;
        private readonly Type m_elementType;
        /// <summary>
        /// Flat row-major storage. Entries stay null until they are read or stored, and GetElement
        /// fills a null entry with the element type's default.
        /// </summary>
        private readonly Slot[] m_elements;
        private readonly int[] m_lengths;
        private readonly int[] m_lowerBounds;

        internal ArraySlot(IHost host, Type elementType, int[] lengths, int[] lowerBounds)
            : base(host)
        {
            m_elementType = elementType;
            // A single dimension with no lower bound, or a lower bound of 0, makes a vector type.
            // Anything else, including one dimension with lower bound 1, uses MakeArrayType with
            // the rank.
            bool fVector = lengths.Length == 1 && (lowerBounds == null || lowerBounds[0] == 0);
            m_type = fVector ? elementType.MakeArrayType() : elementType.MakeArrayType(lengths.Length);
            // The inputs are cloned, so later changes to the caller's arrays don't alter this
            // array's shape.
            m_lengths = (int[])lengths.Clone();
            // When no lower bounds are given, all of them are zero.
            m_lowerBounds = lowerBounds == null ? new int[lengths.Length] : (int[])lowerBounds.Clone();
            // The element count is the product of the lengths: {2,3} gives 6, and a zero length
            // gives an empty array. A negative length throws before any storage is allocated.
            int count = 1;
            foreach (int length in lengths)
            {
                if (length < 0)
                {
                    throw new InterpreterExecutionException("Negative array length");
                }
                count *= length;
            }
            m_elements = new Slot[count];
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        internal override ICollection<Slot> ChildSlots
        {
            // Returns only the elements that were read or stored; entries never touched are left
            // out.
            get { return Array.FindAll(m_elements, e => e != null); }
        }

        /// <summary>
        /// The total element count across all dimensions, for example 6 for a 2x3 array.
        /// </summary>
        public override int GetArrayLength()
        {
            return m_elements.Length;
        }

        public override int[] GetDimensions()
        {
            return (int[])m_lengths.Clone();
        }

        public override int[] GetLowerBounds()
        {
            return (int[])m_lowerBounds.Clone();
        }

        /// <summary>
        /// Turns per-dimension indices into a row-major flat index after subtracting each lower
        /// bound. For lengths {2,3}, bounds {0,0} and indices {1,2}: first flat = 0*2+1 = 1, then
        /// 1*3+2 = 5. With bounds {1,1}, the same element is at indices {2,3}.
        /// </summary>
        private int GetFlatIndex(int[] indices)
        {
            if (indices.Length != m_lengths.Length)
            {
                throw new InterpreterExecutionException("Wrong number of array indices");
            }
            int flat = 0;
            for (int i = 0; i < indices.Length; i++)
            {
                int index = indices[i] - m_lowerBounds[i];
                // The range check runs for each dimension, and a failure throws
                // IndexOutOfRangeException.
                if (index < 0 || index >= m_lengths[i])
                {
                    throw new IndexOutOfRangeException();
                }
                flat = flat * m_lengths[i] + index;
            }
            return flat;
        }

        /// <summary>
        /// The index is flat. An unset element gets the element type's default, which is then
        /// stored, so later reads return the same slot and field writes made to it are kept.
        /// </summary>
        public override Slot GetElement(int index)
        {
            if (index < 0 || index >= m_elements.Length)
            {
                throw new IndexOutOfRangeException();
            }
            Slot value = m_elements[index];
            if (value == null)
            {
                value = VirtualMachine.GetDefaultValueForType(m_elementType, SlotFactory);
                m_elements[index] = value;
            }
            return value;
        }

        public override Slot GetElement(int[] indices)
        {
            return GetElement(GetFlatIndex(indices));
        }

        /// <summary>
        /// No copying or type conversion happens here; the slot is stored as it is.
        /// </summary>
        public override void StoreElement(int index, Slot value)
        {
            if (index < 0 || index >= m_elements.Length)
            {
                throw new IndexOutOfRangeException();
            }
            m_elements[index] = value;
        }

        public override void StoreElement(int[] indices, Slot value)
        {
            StoreElement(GetFlatIndex(indices), value);
        }

        public override Slot GetElementAddress(int index)
        {
            // The flat index is checked when the address is taken. Multi-dimensional addresses
            // below take their indices without any check here.
            if (index < 0 || index >= m_elements.Length)
            {
                throw new IndexOutOfRangeException();
            }
            return new ArrayElementAddressSlot(this, index);
        }

        public override Slot GetElementAddress(int[] indices)
        {
            return new MDArrayElementAddressSlot(this, indices);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Array: {{{0}}} [{1}]", m_type, m_elements.Length);
        }
    }

    /// <summary>
    /// The enumerator an interpreted array's IEnumerable&lt;T&gt; hands out: it walks the array's elements.
    /// </summary>
    internal class ArrayEnumeratorSlot : HookedObjectSlot
    {
        private readonly Slot m_array;
        /// <summary>
        /// Starts at -1, before the first element, so the first MoveNext moves to index 0.
        /// </summary>
        private int m_index = -1;

        internal ArrayEnumeratorSlot(Slot array, Type type)
            : base(array.Host, type)
        {
            m_array = array;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new[] { m_array }; }
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;
            switch (method.Name)
            {
                case "MoveNext":
                    // The index stops at the length, so calling MoveNext again past the end stays
                    // false. For length 2: -1 to 0 is true, then 1 is true, then 2 is false, and 2
                    // again is false.
                    m_index = Math.Min(m_index + 1, m_array.GetArrayLength());
                    return Utility.GetSlotForBool(SlotFactory, m_index < m_array.GetArrayLength());
                case "get_Current":
                    // Reading Current before the first MoveNext or after the end passes -1 or the
                    // length to GetElement, and ArraySlot's range check throws for those.
                    Slot current = m_array.GetElement(m_index);
                    // Value-type elements are copied, so the caller can't change the array through
                    // the returned slot.
                    current = current.IsValueType ? current.MakeValueTypeCopy() : current;
                    // The generic Current returns the element as it is; the non-generic Current
                    // returns object, so the element is boxed.
                    return method.DeclaringType.IsGenericType ? current : Utility.Box(virtualMachine, current);
                case "Reset":
                    m_index = -1;
                    return null;
                case "Dispose":
                    return null;
            }
            // Any other method throws MethodNotHookedException.
            return ThrowMethodNotHooked(method);
        }
    }

    /// <summary>
    /// The base of the slots that are addresses (managed pointers).
    /// </summary>
    internal abstract class BaseAddressSlot : DefaultSlot
    {
        protected BaseAddressSlot(IHost host)
            : base(host)
        {
        }

        /// <summary>
        /// The default address identity is this slot at offset 0. Slot kinds that know a shared
        /// location override this.
        /// </summary>
        public override VirtualAddress GetVirtualAddress()
        {
            return new VirtualAddress((object)this, 0L);
        }

        /// <summary>
        /// Field access through an address first reads the target with LoadIndirect and then acts
        /// on the slot returned.
        /// </summary>
        public override Slot GetField(FieldInfo field)
        {
            return LoadIndirect().GetField(field);
        }

        public override void SetField(Slot value, FieldInfo field)
        {
            LoadIndirect().SetField(value, field);
        }

        public override Slot GetFieldAddress(FieldInfo field)
        {
            return LoadIndirect().GetFieldAddress(field);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Address: {{{0}}}", GetTypeX());
        }
    }

    internal class ArrayElementAddressSlot : BaseAddressSlot
    {
        private readonly Slot m_array;
        private readonly int m_index;

        internal ArrayElementAddressSlot(Slot array, int index)
            : base(array.Host)
        {
            m_array = array;
            m_index = index;
        }

        public override Type GetTypeX()
        {
            // A byref to the array's element type, built on each call.
            return m_array.GetTypeX().GetElementType().MakeByRefType();
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new[] { m_array }; }
        }

        public override Slot LoadIndirect()
        {
            // Reading through GetElement means an element never set yields the element type's
            // default.
            return m_array.GetElement(m_index);
        }

        public override void StoreIndirect(Slot value)
        {
            m_array.StoreElement(m_index, value);
        }

        /// <summary>
        /// The address of this element in a pinned host copy of the array, as host reflection takes a pointer;
        /// the caller's release frees it and stores the elements the host changed back into the array.
        /// </summary>
        internal Slot PinForHost(VirtualMachine vm, List<Action> release)
        {
            // Converts the whole interpreted array to a host array and keeps a clone of it, so
            // that release can tell which elements the host changed.
            var copy = (System.Array)new DirectExecuteMarshaller(false, vm).ConvertSlotToValue(m_array);
            var given = (System.Array)copy.Clone();
            // The copy is pinned so the address stays valid while host code uses it.
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(copy, System.Runtime.InteropServices.GCHandleType.Pinned);
            release.Add(() =>
            {
                handle.Free();
                // The handle is freed first. Then only elements that differ from the clone by
                // Equals are written back, each passed through GetValueToStoreInArray with the
                // element type; unchanged elements keep their existing slots.
                for (int i = 0; i < copy.Length; i++)
                {
                    if (!Equals(copy.GetValue(i), given.GetValue(i)))
                    {
                        m_array.StoreElement(i, DefaultHostUtility.GetValueToStoreInArray(vm, m_array.GetTypeX().GetElementType(), Utility.GetSlotForObject(vm, copy.GetValue(i)), false));
                    }
                }
            });
            // The pointer is to element m_index in the pinned host copy, not in the interpreted
            // array.
            return Utility.GetSlotForObject(SlotFactory, System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(copy, m_index));
        }
    }

    /// <summary>
    /// The address of an argument of a frame (ldarga).
    /// </summary>
    internal class ArgumentAddressSlot : BaseAddressSlot
    {
        private readonly BaseFrame m_frame;
        private readonly int m_argIdx;

        internal ArgumentAddressSlot(BaseFrame frame, int argIdx, IHost host)
            : base(host)
        {
            m_frame = frame;
            m_argIdx = argIdx;
        }

        public override Type GetTypeX()
        {
            Type type = m_frame.GetArgType(m_argIdx);
            // A byref argument already has an address type, so it isn't wrapped a second time.
            return type.IsByRef ? type : type.MakeByRefType();
        }

        public override Slot LoadIndirect()
        {
            return m_frame.GetArgument(m_argIdx);
        }

        public override void StoreIndirect(Slot value)
        {
            m_frame.SetArgument(m_argIdx, value);
        }

        public override VirtualAddress GetVirtualAddress()
        {
            // The address identity comes from the frame, not from this slot object as in the base
            // class.
            return m_frame.GetVAForArg(m_argIdx);
        }
    }

    /// <summary>
    /// The address of a static field (ldsflda).
    /// </summary>
    internal class StaticFieldAddressSlot : BaseAddressSlot
    {
        private readonly VirtualMachine m_vm;
        private readonly FieldInfo m_field;

        internal StaticFieldAddressSlot(VirtualMachine vm, FieldInfo field)
            : base(vm.Host)
        {
            m_vm = vm;
            m_field = field;
        }

        public override Type GetTypeX()
        {
            return m_field.FieldType.MakeByRefType();
        }

        public override Slot LoadIndirect()
        {
            // Each load and store goes through the VM's static-field storage, so the address sees
            // later writes made by any code.
            return m_vm.ReadStaticField(m_field);
        }

        public override void StoreIndirect(Slot value)
        {
            m_vm.WriteStaticField(m_field, value);
        }
    }

    /// <summary>
    /// A pointer into the characters of a string (or of a string-like buffer).
    /// </summary>
    internal class StringPointerSlot : BaseAddressSlot
    {
        private readonly Type m_pointerType;
        private readonly Slot m_string;
        private readonly int m_offsetInBytes;
        protected readonly int m_offsetToStringData;

        internal StringPointerSlot(Type pointerType, Slot sString, int offsetInBytes, int offsetToStringData)
            : base(sString.Host)
        {
            m_pointerType = pointerType;
            m_string = sString;
            m_offsetInBytes = offsetInBytes;
            m_offsetToStringData = offsetToStringData;
        }

        protected int OffsetToStringData
        {
            get { return m_offsetToStringData; }
        }

        public override Type GetTypeX()
        {
            return m_pointerType;
        }

        private int CharIndex
        {
            // Byte offsets are halved into a char index. For example, offsetInBytes 6 with
            // offsetToStringData 0 gives index 3.
            get { return (m_offsetInBytes + m_offsetToStringData) / sizeof(char); }
        }

        public override Slot LoadIndirect()
        {
            string s = SlotDecoder.GetAsString(m_string);
            // Reads at offsetInBytes/2. A position at or past the end reads '\0'; for example,
            // "abc" at byte offset 6 gives index 3 and returns '\0'.
            int idx = m_offsetInBytes / sizeof(char);
            return Utility.GetSlotForObject(SlotFactory, idx < s.Length ? s[idx] : '\0');
        }

        public override void StoreIndirect(Slot value)
        {
            // In this class the store always throws because strings are immutable. SetArrayElement
            // is virtual, so a derived slot kind can allow it.
            SetArrayElement(m_string, CharIndex, value);
        }

        /// <summary>
        /// Pointer arithmetic makes a new slot over the same string with the byte offset moved. The
        /// offset is in bytes: byte offset 4 plus 2 gives 6, which is the next char.
        /// </summary>
        public override Slot PointerAdd(int offset)
        {
            return ConvertToPointer(m_pointerType, m_string, 0, m_offsetInBytes + offset);
        }

        public override long GetAsPointerWorker()
        {
            // The pointer's numeric value is only the byte offset, not a real memory address.
            return m_offsetInBytes;
        }

        public override Slot ConvertToPointer(Type pointerType)
        {
            // Casting to another pointer type keeps the same string and byte offset.
            return ConvertToPointer(pointerType, m_string, 0, m_offsetInBytes);
        }

        /// <summary>
        /// The address of these characters in the pinned string, as host reflection takes a pointer;
        /// the caller's release frees the handle.
        /// </summary>
        internal Slot PinForHost(List<Action> release)
        {
            // Pins the string that SlotDecoder returns. The address points into that string
            // object, moved by m_offsetInBytes bytes.
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(SlotDecoder.GetAsString(m_string), System.Runtime.InteropServices.GCHandleType.Pinned);
            // The handle stays allocated until the caller runs the release actions.
            release.Add(handle.Free);
            return Utility.GetSlotForObject(SlotFactory, handle.AddrOfPinnedObject() + m_offsetInBytes);
        }

        protected virtual void SetArrayElement(Slot sArray, int index, Slot value)
        {
            throw new InterpreterExecutionException("Strings are immutable");
        }

        protected virtual int GetArrayLength(Slot sArray)
        {
            // The length in chars, including the string-data offset. For example, "abc" with
            // offsetToStringData 4 gives 3 + 2 = 5.
            return SlotDecoder.GetAsString(sArray).Length + (m_offsetToStringData / sizeof(char));
        }

        protected virtual Slot ConvertToPointer(Type pointerType, Slot sArray, int elementOffset, int byteOffset)
        {
            // elementOffset is in chars and is doubled to bytes: elementOffset 1 with byteOffset 2
            // gives 4. The string-data offset is carried over to the new slot.
            return new StringPointerSlot(pointerType, sArray, elementOffset * 2 + byteOffset, m_offsetToStringData);
        }
    }

    /// <summary>
    /// A runtime handle (RuntimeTypeHandle, RuntimeMethodHandle, RuntimeFieldHandle, or a method
    /// pointer from ldftn) over the member it names.
    /// </summary>
    internal class RuntimeHandleSlot : DefaultSlot
    {
        private readonly object m_member;
        private readonly Type m_type;

        internal RuntimeHandleSlot(IHost host, object member, Type type)
            : base(host)
        {
            m_member = member;
            m_type = type;
        }

        internal object Member
        {
            get { return m_member; }
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override Type GetTypeWorker()
        {
            // These casts throw InvalidCastException when the handle names another kind of member,
            // for example GetFieldWorker on a type handle.
            return (Type)m_member;
        }

        public override MethodBase GetMethodWorker()
        {
            return (MethodBase)m_member;
        }

        public override FieldInfo GetFieldWorker()
        {
            return (FieldInfo)m_member;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Handle: {0}", m_member);
        }
    }

    /// <summary>
    /// A delegate built by the interpreter: its target object and method.
    /// </summary>
    internal class DelegateSlot : DefaultSlot
    {
        private readonly Slot m_target;
        private readonly MethodBase m_method;
        private readonly Type m_type;
        /// <summary>
        /// The host delegate, made on the first GetHostDelegate call and reused on every later
        /// call.
        /// </summary>
        private Slot m_hostDelegate;

        internal DelegateSlot(IHost host, Slot target, Slot method, Type delegateType)
            : base(host)
        {
            m_target = target;
            var defaultHost = host as DefaultHost;
            // Under CLR native compilation, a method slot that is not a runtime handle is treated
            // as a function pointer and resolved by the ClrNc service. Otherwise the method comes
            // from the slot's GetMethodWorker, which calls Illegal for slots that don't hold a
            // method.
            m_method = defaultHost != null && defaultHost.IsClrNativeCompilation() && !(method is RuntimeHandleSlot)
                ? defaultHost.GetClrNcHostService().TryResolveFunctionPointerDestination(method)
                : ((DefaultSlot)method).GetMethodWorker();
            m_type = delegateType;
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override MethodBase GetMethodOfDelegate()
        {
            return m_method;
        }

        public override Slot GetTargetObjectOfDelegate()
        {
            return m_target;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new[] { m_target }; }
        }

        /// <summary>
        /// Invoke calls the target method with the delegate's target as its "this"; Target and Method give them;
        /// Equals compares type, method and target.
        /// </summary>
        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            // Equal when the other argument is a DelegateSlot with an equal type and method and a
            // target equal by Slot.IsEqual. Any other argument gives false.
            if (method.Name == "Equals" && callArguments.Args.Length == 1)
            {
                var other = callArguments.Args[0] as DelegateSlot;
                useInterpreter = false;
                return Utility.GetSlotForBool(virtualMachine.SlotFactory, other != null && other.m_type.Equals(m_type)
                    && other.m_method.Equals(m_method) && Slot.IsEqual(other.m_target, m_target));
            }
            if (method.Name == "get_Target" || method.Name == "get_Method")
            {
                // The target and the method the delegate was made from (a MethodInfo over the universe's method).
                useInterpreter = false;
                // The MethodBaseSlot is typed as the getter's own return type.
                return method.Name == "get_Target" ? m_target : new MethodBaseSlot(Host, m_method, ((MethodInfo)method).ReturnType);
            }
            // Every other delegate method goes on to the interpreter.
            if (method.Name != "Invoke")
            {
                useInterpreter = true;
                return null;
            }
            useInterpreter = false;
            return Invoke(virtualMachine, m_method, m_target, callArguments.Args);
        }

        /// <summary>
        /// Runs a delegate's method on its target (a static method with a target takes it as its first argument).
        /// </summary>
        internal static Slot Invoke(VirtualMachine virtualMachine, MethodBase method, Slot target, Slot[] arguments)
        {
            // There are three cases. An instance method gets the target as this. A static method
            // with a null target gets the arguments as they are. A static method with a non-null
            // target gets the target as its first argument, so static M(a, b) with target t and
            // arguments {x} runs M(t, x).
            Slot thisSlot = method.IsStatic || target.IsNull() ? null : target;
            var args = new CallArgs(thisSlot, arguments);
            if (method.IsStatic && !target.IsNull())
            {
                var closedArgs = new Slot[arguments.Length + 1];
                closedArgs[0] = target;
                arguments.CopyTo(closedArgs, 1);
                args = new CallArgs(null, closedArgs);
            }
            // Virtual dispatch is asked for only for virtual instance methods, so an override on
            // the target's type can run.
            Slot ret = virtualMachine.ExecuteMethod(method, args, method.IsVirtual && !method.IsStatic);
            return ret ?? Utility.GetSlotForNull(virtualMachine.SlotFactory);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Delegate: {{{0}}} -> {1}", m_type, m_method);
        }

        /// <summary>
        /// A real delegate of the host's delegate type whose calls run this delegate in the interpreter,
        /// for host code that takes a delegate; the same one each time, so host code can compare and remove it.
        /// </summary>
        internal Slot GetHostDelegate(VirtualMachine vm, Type delegateType)
        {
            if (m_hostDelegate != null)
            {
                return m_hostDelegate;
            }
            // Builds an expression-tree lambda of the host delegate type. Each host parameter is
            // converted to object and packed into an object[] for Callback.Invoke, and the result
            // is either converted back to the delegate's return type or dropped in a void block.
            System.Type hostType = HostObjectSlot.HostAdapter.GetHostTypeFromLmrType(delegateType);
            System.Reflection.MethodInfo invoke = hostType.GetMethod("Invoke");
            MethodBase interpretedInvoke = m_type.GetMethod("Invoke");
            var callback = new Callback(vm, this, interpretedInvoke);
            var parameters = new List<System.Linq.Expressions.ParameterExpression>();
            var boxed = new List<System.Linq.Expressions.Expression>();
            foreach (System.Reflection.ParameterInfo parameter in invoke.GetParameters())
            {
                var p = System.Linq.Expressions.Expression.Parameter(parameter.ParameterType, parameter.Name);
                parameters.Add(p);
                boxed.Add(System.Linq.Expressions.Expression.Convert(p, typeof(object)));
            }
            System.Linq.Expressions.Expression body = System.Linq.Expressions.Expression.Call(
                System.Linq.Expressions.Expression.Constant(callback),
                typeof(Callback).GetMethod("Invoke"),
                System.Linq.Expressions.Expression.NewArrayInit(typeof(object), boxed));
            body = invoke.ReturnType == typeof(void)
                ? (System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Block(typeof(void), body)
                : System.Linq.Expressions.Expression.Convert(body, invoke.ReturnType);
            // Compiled once; the result is wrapped as a real object slot and kept in
            // m_hostDelegate.
            Delegate hostDelegate = System.Linq.Expressions.Expression.Lambda(hostType, body, parameters).Compile();
            m_hostDelegate = RealObjectSlot.Create(Host, hostDelegate);
            return m_hostDelegate;
        }

        private sealed class Callback
        {
            private readonly VirtualMachine m_vm;
            private readonly DelegateSlot m_delegate;
            private readonly MethodBase m_invoke;

            internal Callback(VirtualMachine vm, DelegateSlot target, MethodBase invoke)
            {
                m_vm = vm;
                m_delegate = target;
                m_invoke = invoke;
            }

            /// <summary>
            /// Wraps each host argument as a slot and marshals it to the parameter type of the
            /// interpreted Invoke. It then runs the delegate through TryExecute with the
            /// DelegateSlot as this. A void Invoke returns null; otherwise the result slot is
            /// converted back to a host value.
            /// </summary>
            public object Invoke(object[] args)
            {
                ParameterInfo[] parameters = m_invoke.GetParameters();
                var slots = new Slot[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    slots[i] = m_vm.TryAutoMarshal(Utility.GetSlotForObject(m_vm, args[i]), parameters[i].ParameterType);
                }
                bool useInterpreter;
                // m_invoke is the delegate type's Invoke method, so TryExecute takes its Invoke
                // path, which sets useInterpreter to false; the flag is not read.
                Slot result = m_delegate.TryExecute(m_vm, m_invoke, new CallArgs(m_delegate, slots), out useInterpreter);
                if (!Utility.HasReturnValue(m_invoke))
                {
                    return null;
                }
                return new DirectExecuteMarshaller(true, m_vm).ConvertSlotToValue(result);
            }
        }
    }

    /// <summary>
    /// The interpreter's stand-in for an AppDomain object, known by its id.
    /// </summary>
    internal class AppDomainSlot : DefaultSlot
    {
        private readonly int m_id;

        internal AppDomainSlot(IHost host, int id)
            : base(host)
        {
            m_id = id;
        }

        internal int Id
        {
            get { return m_id; }
        }

        public override Type GetTypeX()
        {
            // The type is looked up among the universe's known types on each call.
            return Host.TypeUniverse.GetKnownType(KnownType.System_AppDomain);
        }

        public override string ToString()
        {
            return "AppDomain #" + m_id.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// An address in the interpreter's address space: the object that holds the data and an offset.
    /// </summary>
    internal sealed class VirtualAddress
    {
        private readonly object m_owner;
        private readonly long m_offset;

        internal VirtualAddress(object owner)
            : this(owner, 0L)
        {
        }

        internal VirtualAddress(object owner, long offset)
        {
            m_owner = owner;
            m_offset = offset;
        }

        internal object Owner
        {
            get { return m_owner; }
        }

        internal long Offset
        {
            get { return m_offset; }
        }

        internal long Length
        {
            get { return m_offset; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as VirtualAddress;
            // Two addresses are equal when their owners are equal by object.Equals and their
            // offsets match.
            return other != null && object.Equals(other.m_owner, m_owner) && other.m_offset == m_offset;
        }

        public override int GetHashCode()
        {
            // Consistent with Equals; a null owner contributes 0 to the hash.
            return (m_owner == null ? 0 : m_owner.GetHashCode()) ^ m_offset.GetHashCode();
        }
    }

    /// <summary>
    /// The shape GetObjectLayout and GetArrayElementLayout return: an object's size and the offset
    /// of each field.
    /// </summary>
    internal interface IObjectLayout
    {
        int ObjectSize { get; }

        int GetFieldOffset(FieldInfo field);
    }

    /// <summary>
    /// Turns a slot into a host object for an expected type.
    /// </summary>
    internal interface IObjectMarshaller
    {
        object GetAsHostObject(Slot s, Type expectedType);
    }
}
