/*
 * Stands for a System.Type object inside the interpreter and holds the metadata type it describes,
 * separately from the slot's own type, which is passed in as typeOfType. TryExecute answers a
 * fixed set of instance methods by name, split into public and non-public ones, using the held
 * type. Enum name and enum data lookups are handed back to the interpreter. Any other method, and
 * any static method, throws as not hooked. The virtual address is derived from the described type.
 */
using System;
using System.Globalization;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class TypeSlot : HookedObjectSlot
    {
        /// <summary>
        /// The type this slot describes, as opposed to the slot's own System.Type type given to the
        /// base constructor.
        /// </summary>
        private readonly Type m_type;

        public TypeSlot(IHost host, Type type, Type typeOfType)
            : base(host, typeOfType)
        {
            this.m_type = type;
        }

        internal Type TypeX 
        {
            get { return this.m_type; }
        }

        public override VirtualAddress GetVirtualAddress()
        {
            return new VirtualAddress(this.TypeX);
        }

        public String FullName
        {
            get { return this.m_type.FullName; }
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "System.Type: {{{0}}}", this.m_type.FullName);
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;

            // The return type is read up front because both type-handle cases build their result
            // slot with it.
            Type returnType = ((MethodInfo)method).ReturnType;

            if (method.IsPublic && !method.IsStatic)
            {
                switch (method.Name)
                {
                    case "get_TypeHandle":
                        return virtualMachine.SlotFactory.GetSlotForRuntimeTypeHandle(this.m_type, returnType);
                    case "IsDefined":
                        bool isDefined = Utility.IsCustomAttributeDefined(this.m_type, SlotDecoder.GetAsType(callArguments.Args[0]), SlotDecoder.GetAsBoolean(callArguments.Args[1]));
                        return Utility.GetSlotForBool(virtualMachine.SlotFactory, isDefined);
                    case "get_TypeInitializer":
                        return this.ThrowMethodNotHooked(method);
                    case "GetCustomAttributes":
                        return Utility.GetCustomAttributesAsArraySlot(virtualMachine, this.m_type, callArguments);
                    case "IsEquivalentTo":
                        // Equivalence is reference identity of the decoded type, and a null
                        // argument gives false without being decoded.
                        bool isequiv = !callArguments.Args[0].IsNull() && object.ReferenceEquals(this.m_type, SlotDecoder.GetAsType(callArguments.Args[0]));
                        return Utility.GetSlotForBool(virtualMachine.SlotFactory, isequiv);
                    case "IsInstanceOfType":
                        return Utility.GetSlotForBool(virtualMachine.SlotFactory, Stuff.IsInst(callArguments.Args[0], this.m_type, false));
                    case "GetEnumName":
                    case "GetEnumNames":
                        // These cases return null and set useInterpreter, so the call is left to
                        // the interpreter instead of being answered here.
                        useInterpreter = true;
                        return null; // can be interpreted
                    default:
                        break;
                }
            }
            else if (!method.IsPublic && !method.IsStatic)
            {
                switch (method.Name)
                {
                    case "GetEnumData":
                        useInterpreter = true;
                        return null; // can be interpreted
                    case "GetTypeHandleInternal":
                        return virtualMachine.SlotFactory.GetSlotForRuntimeTypeHandle(this.m_type, returnType);
                    case "System.Reflection.IReflectableType.GetTypeInfo":
                        // The explicit interface implementation returns this same slot as the type
                        // info.
                        return this;
                    default:
                        break;
                }
            }

            return this.ThrowMethodNotHooked(method);
        }

        /// <summary>
        /// Reports the described type, not the slot's own System.Type type.
        /// </summary>
        public override Type GetTypeWorker()
        {
            return m_type;
        }
    }
}
