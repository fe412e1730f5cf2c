using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// This slot implementation is used for types loaded by the target process. It maintains a reference to the 
    /// EE Type class representing the type.
    /// </summary>
    internal class EETypeSlot : DefaultSlot
    {
        Type m_type;
        Type m_containerType;
        public EETypeSlot(Type type, Type containerType, IHost host)
            : base(host)
        {
            Debug.Assert(type != null, "Null type passed to EETypeSlot constructor");

            m_type = type;
            m_containerType = containerType; 
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "EETypeSlot: from {{{0}}}", m_containerType);
        }

        /// <summary>
        /// Returns the container type in which this type was defined.
        /// </summary>
        public Type GetContainerType()
        {
            return m_containerType;
        }
    }

    /// <summary>
    /// This slot is used to implement the semantics of enum types.
    /// </summary>
    internal class EnumSlot : DefaultSlot
    {
        Slot m_value;
        Type m_typeEnum;

        /// <param name="value">
        /// Usually the value here would be represented as a primitive. The reason it wouldn't be is that you can
        /// have weird enums that have a 64-bit underlying value that has the high bits as part of the value, in which case
        /// its type would be represented like an I8 in a funny way!
        /// </param>
        internal EnumSlot(Slot value, Type typeEnum)
            : base(value.Host)
        {
            // Just to make sure - make sure that the value field has a valid type for an enum, and is a value type
            SlotDecoder.GetAsPrimitive(value);
            Utility.GetUnderlyingEnumType(typeEnum);

            m_value = value;
            m_typeEnum = typeEnum;
        }

        public override Type GetTypeX()
        {
            return m_typeEnum;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Enum {0}: {1}", m_typeEnum, m_value);
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new[] { m_value }; }
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            m_value.GetBytes(buffer, bufferOffset, slotOffset, length);
        }

        public override Slot GetField(FieldInfo field)
        {
            if(field.Name.Equals("value__"))
            {
                return m_value;
            }
            else
            {
                return base.GetField(field);
            }
        }
    }

    /// <summary>
    /// This slot is used for implementing CLR methods relevant to the ExecutionContext object.
    /// </summary>
    internal class ExecutionContextSlot : HookedObjectSlot
    {
        public ExecutionContextSlot(IHost host)
            : base(host, host.TypeUniverse.GetKnownType(System.Reflection.Adds.KnownType.ExecutionContext))
        { }

        
        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }

    }

    internal class FieldAddressSlot : BaseAddressSlot
    {
        Slot m_owner;
        FieldInfo m_field; // field owned by m_owner, or a static field.

        public FieldAddressSlot(Slot owner, FieldInfo field)
            : base(owner.Host)
        {
            m_owner = owner;
            m_field = field;
        }

        public override Type GetTypeX()
        {
            return m_field.FieldType.MakeByRefType();
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new[] { m_owner }; }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Address of field {0} in ({1})", m_field.Name, m_owner);
        }

        public override void StoreIndirect(Slot value)
        {
            m_owner.SetField(value, m_field);
        }

        public override Slot LoadIndirect()
        {
            return m_owner.GetField(m_field);
        }
    }

    /// <summary>
    /// This slot represents a FieldInfo object and implements the reflection methods called on it.
    /// </summary>
    internal class FieldSlot : HookedObjectSlot
    {
        FieldInfo m_field; // The field to which this slot corresponds

        internal FieldSlot(IHost host, FieldInfo field, Type typeOfField)
            : base(host, typeOfField)
        {
            m_field = field;
        }

        public override FieldInfo GetFieldWorker()
        {
            return m_field;
        }

        public override VirtualAddress GetVirtualAddress()
        {
            return new VirtualAddress(m_field);
        }

        /// <summary>
        /// Implementation of ToString
        /// </summary>
        public override string ToString()
        {
            return m_field.ToString();
        }

        /// <summary>
        /// Performs reflection over methods of <see cref="FieldInfo"/> to affect the slot.
        /// </summary>
        /// <param name="useInterpreter">Always set to false</param>
        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;

            FieldInfo fieldInfo = SlotDecoder.GetAsField(this);

            if (method.IsPublic
                || method.Name.Equals("UnsafeSetValue")
                || method.Name.Equals("UnsafeGetValue")
                || method.Name.Equals("CheckConsistency"))
            {
                switch (method.Name)
                {
                    case "GetValue":
                    case "UnsafeGetValue":
                        Slot sThisForGet = callArguments.Args[0];
                        if (fieldInfo.IsStatic == false)
                        {
                            return sThisForGet.GetField(m_field);
                        }
                        return virtualMachine.Host.ReadStaticField(fieldInfo, virtualMachine);
                    case "UnsafeSetValue":
                        Slot sThisForSet = callArguments.Args[0];
                        Slot sValue = callArguments.Args[1];
                        var typeOfField = fieldInfo.FieldType;
                        if (typeOfField.IsValueType && sValue.IsBox)
                        {
                            sValue = sValue.GetUnboxValue();
                        }
                        else if (!typeOfField.IsValueType && sValue.IsValueType && !sValue.IsBox)
                        {
                            sValue = virtualMachine.SlotFactory.CreateBox(sValue);
                        }
                        Slot sMarshaled = virtualMachine.TryAutoMarshal(sValue, typeOfField);
                        if (fieldInfo.IsStatic)
                        {
                            virtualMachine.Host.WriteStaticField(fieldInfo, sMarshaled, virtualMachine);
                        }
                        else
                        {
                            sThisForSet.SetField(sMarshaled, fieldInfo);
                        }
                        return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                    case "CheckConsistency":
                        if (callArguments.Args.Length != 1 || !Utility.IsBuiltInType(((MethodInfo)method).ReturnType, System.Reflection.Adds.CorElementType.Void))
                        {
                            return ThrowMethodNotHooked(method);
                        }
                        Slot envTest = callArguments.Args[0];
                        if (!m_field.IsStatic && !Stuff.IsInst(envTest, m_field.DeclaringType, true))
                        {
                            if (envTest.IsNull())
                            {
                                var message = DefaultHostUtility.
                                    GetMscorlibResourceValue(virtualMachine, "RFLCT.Targ_StatFldReqTarg");
                                throw virtualMachine.GetBuiltInSystemException(System.Reflection.Adds.KnownType.Null, message, null);
                            }
                            else
                            {
                                var message = DefaultHostUtility.GetMscorlibResourceValue(virtualMachine, "Arg_FieldDeclTarget");
                                var formattedMessage = string.Format(DefaultHostUtility.GetCurrentUICultureAsHostObject(virtualMachine), message,
                                    m_field.Name, m_field.DeclaringType, envTest.GetTypeX().ToString());
                                throw virtualMachine.GetBuiltInSystemException(System.Reflection.Adds.KnownType.ArgumentException, formattedMessage, null);
                            }
                        }

                        return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                    case "GetCustomAttributes":
                        return Utility.GetCustomAttributesAsArraySlot(virtualMachine, m_field, callArguments);
                    case "IsDefined":
                        bool isDefined = Utility.IsCustomAttributeDefined(m_field,
                             SlotDecoder.GetAsType(callArguments.Args[0]), SlotDecoder.GetAsBoolean(callArguments.Args[1]));
                        return Utility.GetSlotForBool(virtualMachine.SlotFactory, isDefined);
                    default:
                        return null;
                }
            }
            else
            {
                return ThrowMethodNotHooked(method);
            }
        }
    }

    internal class GCHandleSlot : HookedObjectSlot
    {
        Slot m_value; // the Slot that this handle refers to.
        public GCHandleSlot(Slot value, IHost host, Type type)
            : base(host, type)
        { 
            m_value = value;
        }

        internal static Slot __cctor(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return null;
        }
        internal static Slot __ctor(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return new GCHandleSlot(args.Args[0], vm.Host, method.DeclaringType);
        }

        public override Slot MakeValueTypeCopy()
        {
            return this;
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            // Currently only support GCHandle.AddrOfPinnedObject
            useInterpreter = true;

            switch (method.Name)
            {
                case "AddrOfPinnedObject":
                    var returnType = ((MethodInfo)method).ReturnType;
                    ValueTypeSlot returnSlot = new ValueTypeSlot(returnType, virtualMachine.Host);
                    FieldInfo valueHolderField = returnType.GetField("m_value", BindingFlags.Instance |
                                                                                            BindingFlags.NonPublic |
                                                                                            BindingFlags.Public);
                    Slot sPointer = m_value.GetElementAddress(0).ConvertToPointer(m_value.GetTypeX().GetElementType().MakePointerType());
                    returnSlot.SetField(sPointer, valueHolderField);
                    useInterpreter = false;
                    return returnSlot;
            }
            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }
    }

    /// <summary>
    /// Base class for a "special" slot, meaning it's one that implements a built-in type for which we need
    /// other parts of the CLR to exhibit expected behavior.
    /// </summary>
    internal class HookedObjectSlot : DefaultSlot
    {
        Type m_type;
        public HookedObjectSlot(IHost host, Type type)
            : base(host) 
        { 
            m_type = type;
        }

        public sealed override Type GetTypeX()
        {
            return m_type;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Hooked Object: {{{0}}}", m_type);
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }

        /// <summary>
        /// Anything that is a HookedObjectSlot should not be null.
        /// </summary>
        public sealed override bool IsNull()
        {
            return false;
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;
            return ThrowMethodNotHooked(method);
        }
        
        /// <summary>
        /// Throws a <see cref="MethodNotHookedException"/> for the given method.
        /// </summary>
        protected Slot ThrowMethodNotHooked(MethodBase method)
        {
            throw new MethodNotHookedException(method);
        }

        public override Slot GetField(FieldInfo field)
        {
            throw new FieldAccessOfHookedObjectSlotException(this, field);
        }
    }

    /// <summary>
    /// Thrown when a field access operation is performed on a hooked object. 
    /// </summary>
    internal class FieldAccessOfHookedObjectSlotException : InterpreterExecutionException
    {
        HookedObjectSlot m_slot; // the slot on which a field operation is being performed
        FieldInfo m_field; // the field on which the core library is performing an operation
        [DebuggerStepThrough]
        internal FieldAccessOfHookedObjectSlotException(HookedObjectSlot slot, FieldInfo field)
        {
            m_slot = slot;
            m_field = field;
        }

        /// <summary>
        /// The slot on which a field operation is being performed
        /// </summary>
        public Slot Slot
        {
            get { return m_slot; }
        }

        /// <summary>
        /// The field on which the core library is performing an operation.
        /// </summary>
        public FieldInfo Field
        {
            get { return m_field; }
        }

    }

    /// <summary>
    /// Thrown when executing code that calls a method on an object with a special slot which was not implemented.
    /// </summary>
    internal class MethodNotHookedException : InterpreterExecutionException
    {
        public readonly MethodBase Method;

        internal MethodNotHookedException(MethodBase method)
        {
            Method = method;
        }
    }

}
