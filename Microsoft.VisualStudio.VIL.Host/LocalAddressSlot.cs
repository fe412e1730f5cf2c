/*
 * Gives the interpreter slots that stand in for addresses, reflection objects and a few special
 * objects, each reached through overrides of its slot base class. The two address slots keep a
 * reference to where the value lives, a frame plus local index or an array plus indices.
 * LoadIndirect and StoreIndirect read and write that location instead of a copied value.
 * MethodBaseSlot and ModuleSlot answer reflection calls by method name inside TryExecute and throw
 * MethodNotHookedException for names they do not handle. MutableStringSlot backs a string with a
 * writable char buffer, exposed to code through its length fields and pointer conversion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// This Slot type represents the address of a local variable. This is the kind of slot placed on the evaleu stack by the
    /// ldloca instruction. Operations on this type of slot will be converted into loads and stores to the local variable that
    /// this address corresponds to.
    /// </summary>
    internal class LocalAddressSlot : BaseAddressSlot
    {
        /// <summary>
        /// The frame and index are kept instead of the local's value, so every load or store
        /// through this address reads or writes the live local.
        /// </summary>
        private IVirtualStackFrame m_frame;
        private int m_localIdx;

        public LocalAddressSlot(IVirtualStackFrame frame, int localIdx, IHost host)
            : base(host)
        {
            Debug.Assert(frame != null, "Must have a valid frame when creating an address to a local variable");
            Debug.Assert(localIdx >= 0, "Invalid (negative) local index");

            m_frame = frame;
            m_localIdx = localIdx;
        }

        /// <summary>
        /// The address type is a by-ref of the local's declared type, looked up from the frame on
        /// each call.
        /// </summary>
        public override Type GetTypeX()
        {
            return m_frame.GetLocalType(m_localIdx).MakeByRefType();
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }

        public override void StoreIndirect(Slot value)
        {
            m_frame.SetLocalVariable(m_localIdx, value);
        }

        /// <summary>
        /// A fresh read from the frame each time, so a store made through another address to the
        /// same local is seen here.
        /// </summary>
        public override Slot LoadIndirect()
        {
            return m_frame.GetLocalVariable(m_localIdx);
        }

        public override string ToString()
        {
            return string.Concat("Address of local #", m_localIdx, " in frame ", m_frame.ToString());
        }

        /// <summary>
        /// Gets the VA of the local variable in the debugger process.
        /// </summary>
        public override VirtualAddress GetVirtualAddress()
        {
            return m_frame.GetVAForLocal(m_localIdx);
        }
    }

    /// <summary>
    /// Address of one element of a multi-dimensional array; loads and stores go to the array slot
    /// itself.
    /// </summary>
    internal class MDArrayElementAddressSlot : BaseAddressSlot
    {
        Slot m_array;
        int[] m_indices;
        public MDArrayElementAddressSlot(Slot array, int[] indices)
            : base(array.Host)
        {
            m_array = array;
            // The indices are copied into a private array, so a caller that reuses or changes its
            // own index array afterwards does not move this address.
            m_indices = new int[indices.Length];
            Array.Copy(indices, m_indices, indices.Length);
        }

        /// <summary>
        /// The array is listed as the only child slot, since this address depends on it.
        /// </summary>
        internal override ICollection<Slot> ChildSlots
        {
            get { return new[] { m_array }; }
        }

        public override Type GetTypeX()
        {
            // Element type of the array's type made by-ref; for example an int[,] gives int
            // by-ref.
            return m_array.GetTypeX().GetElementType().MakeByRefType();
        }

        public override string ToString()
        {
            // Builds the comma-joined index list, so indices {1, 2} print as "[1,2]" using the
            // invariant culture.
            var indicesAsStrings = new string[m_indices.Length];
            for (int i = 0; i < m_indices.Length; i++)
            {
                indicesAsStrings[i] = m_indices[i].ToString(CultureInfo.InvariantCulture);
            }
            var sIndices = string.Join(",", indicesAsStrings);
            return string.Format(CultureInfo.InvariantCulture, "MDArrayElementAddress of element [{0}] in ({1})",
                sIndices, m_array);
        }

        public override Slot LoadIndirect()
        {
            return m_array.GetElement(m_indices);
        }

        public override void StoreIndirect(Slot value)
        {
            m_array.StoreElement(m_indices, value);
        }
    }

    /// <summary>
    /// Represents a method base slot, which should implement the ToString in a reasonable way. 
    /// </summary>
    internal class MethodBaseSlot : HookedObjectSlot
    {
        /// <summary>
        /// The reflected method this slot describes; the method passed to TryExecute is the one
        /// being called on the slot, not this one.
        /// </summary>
        MethodBase m_method;
        internal MethodBaseSlot(IHost host, MethodBase method, Type methodType) : base(host, methodType)
        {
            m_method = method;
        }

        /// <summary>
        /// Returns the method this slot wraps, which GetMethodWorker callers use to recover it from
        /// the slot.
        /// </summary>
        public override MethodBase GetMethodWorker()
        {
            return m_method;
        }


        /// <summary>
        /// Implements the reflection methods of MethodBase that are called on this slot. Explicit implementations of
        /// System.Runtime.InteropServices._MethodBase are mapped to the method of the same name.
        /// </summary>
        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {

            useInterpreter = false;

            // Explicit interface implementations carry names prefixed with this interface name.
            // They are renamed to the bare method name and looked up on the declaring type with
            // the same parameter types. If no match is found the original method is kept.
            string sClass = "System.Runtime.InteropServices._MethodBase";
            if (method.Name.StartsWith(sClass, StringComparison.OrdinalIgnoreCase))
            {
                // For example "System.Runtime.InteropServices._MethodBase.Invoke" becomes
                // "Invoke", skipping the prefix plus its dot.
                String newName = method.Name.Substring(sClass.Length + 1); // add 1 for the period
                ParameterInfo[] interfaceParameters = method.GetParameters();
                Type[] interfaceParameterTypes = new Type[interfaceParameters.Length];
                for (int i = 0; i < interfaceParameters.Length; i++)
                {
                    interfaceParameterTypes[i] = interfaceParameters[i].ParameterType;
                }
                MethodInfo mappedMethod = method.DeclaringType.GetMethod(newName, interfaceParameterTypes);
                if (mappedMethod != null)
                {
                    method = mappedMethod;
                }
            }

            // Public methods not named in this switch return null. Non-public methods not named in
            // the second switch throw MethodNotHookedException.
            if (method.IsPublic)
            {
                switch (method.Name)
                {
                    case "Invoke":
                        return ExecuteInvoke(virtualMachine, method, callArguments);
                    case "get_MethodHandle":
                        // The handle is built from the wrapped method m_method, not from the
                        // method being called.
                        return SlotFactory.GetSlotForRuntimeMethodHandle(m_method);
                    case "GetCustomAttributes":
                        return Utility.GetCustomAttributesAsArraySlot(virtualMachine, m_method, callArguments);
                    case "IsDefined":
                        bool isDefined = Utility.IsCustomAttributeDefined(m_method,
                             SlotDecoder.GetAsType(callArguments.Args[0]), SlotDecoder.GetAsBoolean(callArguments.Args[1]));
                        return Utility.GetSlotForBool(virtualMachine.SlotFactory, isDefined);
                    default:
                        return null;
                }
            }
            else
            {
                switch (method.Name)
                {
                    // Scans instance and static, public and non-public methods of the declaring
                    // type. It returns true as soon as a second method with the same name appears,
                    // and false if at most one does.
                    case "get_IsOverloaded":
                        bool firstFound = false;
                        foreach (var overload in m_method.DeclaringType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        {
                            if (overload.Name == m_method.Name)
                            {
                                if (!firstFound)
                                {
                                    firstFound = true;
                                }
                                else
                                {
                                    return Utility.GetSlotForBool(virtualMachine.SlotFactory, true);
                                }
                            }
                        }
                        return Utility.GetSlotForBool(virtualMachine.SlotFactory, false);
                    case "GetParameterTypes":
                        // Produces a Type array slot sized to the parameter count and fills it in
                        // order, one Type slot per parameter.
                        ParameterInfo[] methodParameterTypes = m_method.GetParameters(); ;
                        var rtTypeType = virtualMachine.TypeUniverse.GetBuiltInType(System.Reflection.Adds.CorElementType.Type);
                        var slotResult = Utility.GetSlotForArray(virtualMachine.SlotFactory, rtTypeType, methodParameterTypes.Length);
                        int idx = 0;
                        foreach (ParameterInfo pInfo in methodParameterTypes)
                        {
                            var slotParamType = Utility.GetSlotForType(virtualMachine.SlotFactory, pInfo.ParameterType);
                            slotResult.StoreElement(idx++, slotParamType);
                        }
                        return slotResult;
                    case "GetRuntimeModule":
                        // The wrapped method's module is handed to the slot factory as a host
                        // object.
                        return virtualMachine.SlotFactory.GetSlotForHostObject(m_method.Module);
                    default:
                        // There's no hook for this method, so throw.
                        return ThrowMethodNotHooked(method);
                }
            }

        }

        /// <summary>
        /// Implements Invoke. A constructor invoked with a single argument takes an array of arguments; otherwise
        /// Invoke takes the target object and an array of arguments.
        /// </summary>
        private Slot ExecuteInvoke(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments)
        {
            Slot sResult;
            // Counts the parameters of the Invoke overload being called, which picks the form. For
            // example, ConstructorInfo.Invoke(object[]) has 1 and MethodBase.Invoke(object,
            // object[]) has 2. Other counts yield null.
            int argsLength = Utility.ParameterCount(method);
            if (m_method.IsConstructor && argsLength == 1)
            {
                sResult = ExecuteConstructorInvoke(virtualMachine, callArguments);
            }
            else if (argsLength == 2)
            {
                sResult = ExecuteTwoArgInvoke(virtualMachine, callArguments);
            }
            else
            {
                sResult = null;
            }
            return sResult;
                    
        }

        /// <summary>
        /// Invokes the method with a target object and an array of arguments.
        /// </summary>
        private Slot ExecuteTwoArgInvoke(VirtualMachine virtualMachine, CallArgs callArguments)
        {
            Slot sThis = callArguments.Args[0];
            Slot sParams = callArguments.Args[1];
            // The first argument is the target object and the second the argument array; the
            // reflection helper performs the call.
            Slot sResult = Utility.InvokeMethodViaReflection(virtualMachine, m_method, sThis, sParams);
            
            // Invoke can return null here, because a null slot is a C# null, not 
            // a MSIL null. Make it a proper MSIL null.
            if(sResult == null)
            {
                sResult = Utility.GetSlotForNull(virtualMachine.SlotFactory);
            }
            return sResult;
        }

        /// <summary>
        /// Reifies the logic for menthod executing with Invoke when a constructor is invoked.
        /// </summary>
        private Slot ExecuteConstructorInvoke(VirtualMachine virtualMachine, CallArgs callArguments)
        {
            // The single argument is the array of constructor arguments; no target object is
            // passed.
            Slot sArr = callArguments.Args[0];

            Slot[] args = new Slot[sArr.GetArrayLength()];

            ParameterInfo[] parameters = m_method.GetParameters();
            // Each element is type-checked against the matching constructor parameter. A
            // value-type parameter receiving a boxed value is unboxed before the call.
            for (int i = 0; i < args.Length; ++i)
            {
                args[i] = sArr.GetElement(i);
                Type parameterType = parameters[i].ParameterType;
                if (!Stuff.IsInst(args[i], parameterType, true))
                {
                    throw new InterpreterExecutionException("Cannot invoke method; argument is wrong type");
                }
                if (parameterType.IsValueType && !args[i].IsValueType)
                {
                    args[i] = args[i].GetUnboxValue();
                }
            }
            CallArgs realMethodArgs = new CallArgs();
            realMethodArgs.Args = args;
            // The constructor runs in the interpreter with the rebuilt arguments, and its result
            // is returned as the Invoke result.
            return virtualMachine.ExecuteMethod(m_method, realMethodArgs);
        }
    }

    /// <summary>
    /// Module reflection object; only a few module calls are answered, others throw or return null
    /// as described below.
    /// </summary>
    internal class ModuleSlot : HookedObjectSlot
    {
        Module m_module;
        internal ModuleSlot(IHost host, Module module, Type typeOfModule) : base(host, typeOfModule)
        {
            m_module = module;
        }

        public override Module GetModuleWorker()
        {
            return m_module;
        }



        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;

            // get_ModuleHandle throws; any other public method falls through to return null.
            // Non-public methods other than GetRuntimeAssembly throw MethodNotHookedException.
            if (method.IsPublic)
            {
                switch (method.Name)
                { 
                    case "get_ModuleHandle":
                        throw new InterpreterExecutionException(method.Name + " not implemented by lmr");
                }
            }
            else
            {
                switch (method.Name)
                {
                    case "GetRuntimeAssembly":
                        // Returns a slot for the assembly that contains the wrapped module.
                        return Utility.GetSlotForAssembly(virtualMachine.SlotFactory, m_module.Assembly);
                    default:
                        return ThrowMethodNotHooked(method);
                }
            }

            return null;
        }

    }

    /// <summary>
    /// This slot type is different than a StringSlot because it allows for the mutation of the characters that represent the string.
    /// </summary>
    internal class MutableStringSlot : DefaultSlot
    {
        /// <summary>
        /// The logical string length, which can be smaller than the buffer; GetStringWorker returns
        /// only this many chars.
        /// </summary>
        int m_stringLength; // Length of the string held in the underlying char[].
        char[] m_chars;
        Type m_type;
        const string StringLengthFieldName = "m_stringLength";
        const string ArrayLengthFieldName = "m_arrayLength";
        const string FirstCharFieldName = "m_firstChar";

        internal MutableStringSlot(int length, IHost host)
            : base(host)
        {
            // The buffer is four chars longer than the requested length. For example, a length of
            // 5 allocates 9 chars, and ArrayLength then reports 9.
            m_chars = new char[length + 4];
            m_stringLength = length;
            m_type = host.TypeUniverse.GetBuiltInType(System.Reflection.Adds.CorElementType.String);
        }

        public override string ToString()
        {
            return "Mutable string: \"" + new string(m_chars) + "\"";
        }

        /// <summary>
        /// Builds the string from the first m_stringLength chars of the buffer, so writes past that
        /// length are not returned.
        /// </summary>
        protected internal override string GetStringWorker()
        {
            return new string(m_chars, 0, m_stringLength);
        }

        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        /// <summary>
        /// Only the array-length and string-length fields can be read, each returned as an integer
        /// slot. Any other field name throws InterpreterExecutionException.
        /// </summary>
        public override Slot GetField(FieldInfo field)
        {
            switch (field.Name)
            {
                case ArrayLengthFieldName:
                    return Utility.GetSlotForInteger(SlotFactory, ArrayLength);
                case StringLengthFieldName:
                    return Utility.GetSlotForInteger(SlotFactory, StringLength);
                default:
                   throw new InterpreterExecutionException("Interpreter does not getting fields on string objects");
            }
        }

        /// <summary>
        /// Only m_firstChar has an address; writes through it, via the helper, reach the char
        /// buffer.
        /// </summary>
        public override Slot GetFieldAddress(FieldInfo field)
        {
            string name = field.Name;
            if (name == FirstCharFieldName)
            {
                return DefaultHostUtility.GetAddressOfFirstChar(this);
            }
            else
            {
                throw new InterpreterExecutionException("Interpreter does not getting fields on string objects");
            }

        }

        /// <summary>
        /// Only m_stringLength can be written, which changes how many buffer chars GetStringWorker
        /// returns; other fields throw.
        /// </summary>
        public override void SetField(Slot value, FieldInfo field)
        {
            string name = field.Name;
            if (name == StringLengthFieldName)
            {
                StringLength = SlotDecoder.GetAsInt32(value);
            }
            else
            {
                throw new InterpreterExecutionException("Interpreter does not getting fields on string objects");
            }
        }


        int ArrayLength
        {
            get { return m_chars.Length; }
        }

        int StringLength
        {
            get { return m_stringLength; }
            set { m_stringLength = value; }
        }

        /// <summary>
        /// The pointer starts at byte offset 0 and carries the host's offset from the object start
        /// to the string data. Char positions computed by the pointer slot therefore include the
        /// header.
        /// </summary>
        public override Slot ConvertToPointer(Type pointerType)
        {
            int stringDataOffset = this.DefaultHost.GetOffsetToStringData();
            
            return new MutableStringPointerSlot(pointerType, this, 0, stringDataOffset);
        
       }

        private class MutableStringPointerSlot : StringPointerSlot
        {
 	        /// <summary>
 	        /// Pointer into a MutableStringSlot whose element writes land in the slot's char
 	        /// buffer.
 	        /// </summary>
 	        internal MutableStringPointerSlot(Type pointerType, Slot sString, int offsetInBytes, int offsetToStringData)
                : base(pointerType, sString, offsetInBytes, offsetToStringData)
            {}

            protected override void SetArrayElement(Slot sArray, int index, Slot value)
            {
                var mss = sArray as MutableStringSlot;
                var chValue = (char)SlotDecoder.GetAsInt32(value);
                // The index counts chars from the object start, so the header's char count is
                // subtracted. For example, an 8-byte data offset removes 4, and index 6 writes
                // m_chars[2].
                int idx = index - (OffsetToStringData / sizeof(char));
                try
                {
                    mss.m_chars[idx] = chValue;
                }
                catch (IndexOutOfRangeException)
                {
                    // An index outside the buffer is turned into an interpreter exception instead
                    // of a raw IndexOutOfRangeException.
                    throw new AssertedInterpreterExecutionException("Out of bounds index passed to MutableStringPointerSlot.SetArrayElement");
                }
                
            }
            protected override int GetArrayLength(Slot sArray)
            {
                var mss = sArray as MutableStringSlot;
                // The length seen through the pointer includes the header in chars. For example, a
                // 9-char buffer with an 8-byte data offset reports 13.
                return mss.ArrayLength + (m_offsetToStringData / sizeof(char));
            }
            protected override Slot ConvertToPointer(Type pointerType, Slot sArray, int elementOffset, int byteOffset)
            {
                // Element offsets are in chars, so they are doubled to bytes and added to the byte
                // offset. For example, element 3 with byte offset 2 gives 8.
                var stringSlotOffset = elementOffset * 2 + byteOffset;
                return new MutableStringPointerSlot(pointerType, sArray, stringSlotOffset, OffsetToStringData);
            }
        }
    }

    /// <summary>
    /// Represents a null object in the interpreter. This slot should be returned whenever
    /// the MSIL would require a null object.
    /// </summary>
    internal class NullSlot : DefaultSlot
    {
        /// <summary>
        /// The type this null is typed as, reported by GetTypeX even though the slot holds no
        /// object.
        /// </summary>
        Type m_type;
        internal NullSlot(DefaultHost host, Type type) : base(host)
        {
            m_type = type;
        }

        /// <summary>
        /// Always true; this is the slot the interpreter checks with IsNull for null references.
        /// </summary>
        public override bool IsNull()
        {
            return true;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }

        public override Type GetTypeX()
        {
            return m_type;
        }
    }

    internal class ObjectSlot : AbstractObjectSlot
    {
        private ExceptionStackTrace m_capturedStackTrace;

        public ObjectSlot(Type type, IHost host)
            : base(type, host)
        {}

        /// <summary>
        /// A field never assigned reads as the default value for its declared type, for example
        /// zero for an int or a null slot for a reference.
        /// </summary>
        protected override Slot GetUninitializedField(FieldInfo field)
        {
            return VirtualMachine.GetDefaultValueForType(field.FieldType, SlotFactory);
        }

        /// <summary>
        /// Holds the stack trace captured for this object; the property stores and returns it
        /// without changing it.
        /// </summary>
        internal override ExceptionStackTrace CapturedStackTrace
        {
            get
            {
                return m_capturedStackTrace;
            }
            set
            {
                m_capturedStackTrace = value;
            }
        }

    }

}
