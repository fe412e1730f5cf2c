/*
 * Builds snapshots of an interpreter slot's value for the debugger's evaluation results. The
 * factory methods (Create, CreateForField, CreateForProperty, CreateVoid, CreateError) choose
 * flags, access, storage and types, and Create further branches on null, array, enum, pointer or
 * other values to pick array bounds and a host object. All of them funnel into CreateInternal,
 * which adds read-only, built-in, object-id, COM and address information from the slot's
 * underlying debugger value and wraps the slot in a PersistentValue. The result owns that
 * PersistentValue and releases it in Dispose, or from the finalizer if Dispose was never called.
 */
namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    using System;
    using System.Reflection.Adds;
    using System.Text;
    using System.Threading.Tasks;
    using System.Collections.ObjectModel;

    using Debugger = Microsoft.VisualStudio.Debugger;
    using Task = System.Threading.Tasks.Task;
    using DefaultPort = Microsoft.VisualStudio.Debugger.DefaultPort;
    using CorType = Debugger.Metadata.Type;
    using DkmClr = Debugger.Clr;
    using CallStack = Debugger.CallStack;
    using Evaluation = Debugger.Evaluation;
    using ComponentInterfaces = Debugger.ComponentInterfaces;

    using DebuggerHost;
    using System.Diagnostics;
    using System.IO;

    public sealed class VilEvaluationResult : IDisposable
    {
        /// <summary>
        /// The frame associated with the evaluation.
        /// </summary>
        public readonly CallStack.DkmStackWalkFrame Frame;
        /// <summary>
        /// Evaluation flags for the expression result.
        /// </summary>
        public readonly Evaluation.DkmEvaluationResultFlags EvalFlags;
        /// <summary>
        /// Value flags for the evaluation result.
        /// </summary>
        public readonly Evaluation.DkmClrValueFlags ValueFlags;
        /// <summary>
        /// The category of the evaluation.
        /// </summary>
        public readonly Evaluation.DkmEvaluationResultCategory Category;
        /// <summary>
        /// The access of the evaluation result.
        /// </summary>
        public readonly Evaluation.DkmEvaluationResultAccessType AccessType;
        /// <summary>
        /// The storage type for the evaluation result.
        /// </summary>
        public readonly Evaluation.DkmEvaluationResultStorageType StorageType;
        /// <summary>
        /// Type modifier flags for the evaluation result.
        /// </summary>
        public readonly Evaluation.DkmEvaluationResultTypeModifierFlags TypeModifierFlags;
        /// <summary>
        /// Runtime type for the evaluation result.
        /// </summary>
        public readonly DkmClr.DkmClrType RuntimeType;
        /// <summary>
        /// Declared type for the evaluation result.
        /// </summary>
        public readonly DkmClr.DkmClrType DeclaredType;
        /// <summary>
        /// Address of value in Dkm Evaluation.
        /// </summary>
        public readonly ulong Address;
        /// <summary>
        /// pUnknown pointer for COM Type value. Zero, if value is not a COM object.
        /// </summary>
        public readonly ulong NativeComPointer;
        /// <summary>
        /// the host clr object, if it exists, and can be contained in a primitive host box.
        /// </summary>
        public readonly object HostObject;
        /// <summary>
        /// The HRESULT of a failed function evaluation, if applicable.
        /// </summary>
        public readonly int RealFuncEvalErrorCode;

        /// <summary>
        /// The dimensions for the array expression of type Array.
        /// </summary>
        public readonly ReadOnlyCollection<int> ArrayDimensions;
        /// <summary>
        /// The lower bounds for the arrays of type Array.
        /// </summary>
        public readonly ReadOnlyCollection<int> ArrayLowerBounds;

        /// <summary>
        /// Owns the wrapped slot; null for null, void and error results, and again after Dispose,
        /// which is what IsNull and Slot report.
        /// </summary>
        private PersistentValue m_value = null;

        /// <summary>
        /// Called from CreateInternal, which has already derived every flag; the alias argument
        /// fills the Alias property, whose setter stays internal.
        /// </summary>
        private VilEvaluationResult(
            PersistentValue value,
            Evaluation.DkmEvaluationResultFlags evalFlags,
            Evaluation.DkmClrValueFlags valueFlags,
            CallStack.DkmStackWalkFrame frame,
            Evaluation.DkmEvaluationResultCategory category,
            Evaluation.DkmEvaluationResultAccessType accessType,
            Evaluation.DkmEvaluationResultStorageType storageType,
            Evaluation.DkmEvaluationResultTypeModifierFlags typeModifierFlags,
            DkmClr.DkmClrType runtimeType,
            DkmClr.DkmClrType declaredType,
            ulong address,
            ulong nativeComPointer,
            string alias,
            object hostObject,
            int hrRealFuncEvalError,
            ReadOnlyCollection<int> arrayDimensions,
            ReadOnlyCollection<int> arrayLowerBounds)
        {
            m_value = value;
            Frame = frame;
            RuntimeType = runtimeType;
            DeclaredType = declaredType;
            Address = address;
            NativeComPointer = nativeComPointer;
            Alias = alias;
            HostObject = hostObject;
            RealFuncEvalErrorCode = hrRealFuncEvalError;
            EvalFlags = evalFlags;
            ValueFlags = valueFlags;
            Category = category;
            AccessType = accessType;
            StorageType = storageType;
            TypeModifierFlags = typeModifierFlags;

            ArrayDimensions = arrayDimensions;
            ArrayLowerBounds = arrayLowerBounds;
        }

        /// <summary>
        /// Runs Dispose for results that were never disposed, so the PersistentValue is still
        /// released; Dispose suppresses this finalizer once it has been called.
        /// </summary>
        ~VilEvaluationResult()
        {
            Dispose();
        }

        /// <summary>
        /// Creates an evaluation result
        /// </summary>
        internal static VilEvaluationResult Create(
            VilTypeSystem typeSystem,
            DkmClr.DkmClrType declaredType,
            Ilrun.Slot slot,
            CallStack.DkmStackWalkFrame frame,
            Evaluation.DkmEvaluationResultFlags evalFlags = default(Evaluation.DkmEvaluationResultFlags),
            Evaluation.DkmEvaluationResultCategory category = Evaluation.DkmEvaluationResultCategory.Data,
            Evaluation.DkmEvaluationResultAccessType accessType = default(Evaluation.DkmEvaluationResultAccessType),
            Evaluation.DkmEvaluationResultStorageType storageType = default(Evaluation.DkmEvaluationResultStorageType),
            Evaluation.DkmEvaluationResultTypeModifierFlags typeModifierFlags = default(Evaluation.DkmEvaluationResultTypeModifierFlags),
            int hrRealFuncEvalError = 0)
        {
            // A null reference has no runtime type to report, so runtimeType is passed as null and
            // CreateInternal falls back to the declared type; CreateInternal also skips all slot
            // inspection, leaving no PersistentValue and IsNull true. Null pointers are excluded
            // here and fall through to the pointer branch below.
            if (slot.IsNull() && !slot.GetTypeX().IsPointer)
            {
                return CreateInternal(
                    typeSystem,
                    slot,
                    frame,
                    evalFlags,
                    valueFlags: 0,
                    category: category,
                    accessType: accessType,
                    storageType: storageType,
                    typeModifierFlags: typeModifierFlags,
                    runtimeType: null,
                    declaredType: declaredType,
                    hostObject: null,
                    hrRealFuncEvalError: hrRealFuncEvalError,
                    arrayDimensions: null,
                    arrayLowerBounds: null);
            }

            // The slot's actual type, converted once to its debugger form and used as runtimeType
            // by every remaining branch.
            CorType valueType = slot.GetTypeX();
            var dkmValueType = typeSystem.GetDkmType(valueType);

            if (valueType.IsArray)
            {
                // Bounds come from the live slot, e.g. a 2x3 zero-based array gives dimensions [2,
                // 3] and lower bounds [0, 0]; arrays get no host object.
                int[] dimensions = slot.GetDimensions();
                int[] lowerbounds = slot.GetLowerBounds();
                return CreateInternal(
                    typeSystem,
                    slot,
                    frame,
                    evalFlags,
                    valueFlags: 0,
                    category: category,
                    accessType: accessType,
                    storageType: storageType,
                    typeModifierFlags: typeModifierFlags,
                    runtimeType: dkmValueType,
                    declaredType: declaredType,
                    hostObject: null,
                    hrRealFuncEvalError: hrRealFuncEvalError,
                    arrayDimensions: new ReadOnlyCollection<int>(dimensions),
                    arrayLowerBounds: new ReadOnlyCollection<int>(lowerbounds));
            }

            if (valueType.IsEnum)
            {
                // The host object for an enum is the boxed underlying primitive value taken from
                // the slot.
                var primitiveValue = Ilrun.SlotDecoder.GetAsPrimitive(slot);
                return CreateInternal(
                    typeSystem,
                    slot,
                    frame,
                    evalFlags,
                    valueFlags: 0,
                    category: category,
                    accessType: accessType,
                    storageType: storageType,
                    typeModifierFlags: typeModifierFlags,
                    runtimeType: dkmValueType,
                    declaredType: declaredType,
                    hostObject: primitiveValue.BoxedValue,
                    hrRealFuncEvalError: hrRealFuncEvalError,
                    arrayDimensions: null,
                    arrayLowerBounds: null);
            }
            else if (valueType.IsPointer)
            {
                // The raw pointer bytes become a signed integer sized by the pointer width, and
                // CreateInternal later turns that integer into Address.
                var bytes = Ilrun.SlotDecoder.GetBytes(slot);
                object hostObject;
                // Example: 8 bytes holding 0x2000 become Int64 8192, which CreateInternal converts
                // to Address 8192 and marks with the Address flag.
                if (bytes.Length == 4)
                {
                    hostObject = BitConverter.ToInt32(bytes, 0);
                }
                else if (bytes.Length == 8)
                {
                    hostObject = BitConverter.ToInt64(bytes, 0);
                }
                else
                {
                    // Any other length yields Int32 zero, which CreateInternal still treats as a
                    // pointer value, so the result gets Address 0 with the Address flag set.
                    hostObject = 0;
                }

                return CreateInternal(
                    typeSystem,
                    slot,
                    frame,
                    evalFlags,
                    valueFlags: 0,
                    category: category,
                    accessType: accessType,
                    storageType: storageType,
                    typeModifierFlags: typeModifierFlags,
                    runtimeType: dkmValueType,
                    declaredType: declaredType,
                    hostObject: hostObject,
                    hrRealFuncEvalError: hrRealFuncEvalError,
                    arrayDimensions: null,
                    arrayLowerBounds: null);
            }

            // All other types try a conversion into a host-side object with no custom marshaler; a
            // false return and an interpreter execution failure both leave the host object null
            // instead of failing the evaluation.
            object hostObj;
            try
            {
                if (!Ilrun.SlotDecoder.TryGetAsHostObject(slot, (Ilrun.CustomSlotMarshaler)null, out hostObj))
                {
                    hostObj = null;
                }
            }
            catch (Ilrun.InterpreterExecutionException)
            {
                hostObj = null;
            }

            return CreateInternal(
                typeSystem,
                slot,
                frame,
                evalFlags,
                valueFlags: 0,
                category: category,
                accessType: accessType,
                storageType: storageType,
                typeModifierFlags: typeModifierFlags,
                runtimeType: dkmValueType,
                declaredType: declaredType,
                hostObject: hostObj,
                hrRealFuncEvalError: hrRealFuncEvalError,
                arrayDimensions: null,
                arrayLowerBounds: null);
        }

        /// <summary>
        /// Maps field metadata onto read-only, access, storage and constant settings, then
        /// delegates to Create.
        /// </summary>
        internal static VilEvaluationResult CreateForField(
            VilTypeSystem typeSystem,
            Ilrun.Slot slot,
            Debugger.Metadata.FieldInfo fieldInfo,
            CallStack.DkmStackWalkFrame frame)
        {
            // Constants and readonly fields are both reported as read-only.
            var evalFlags = (((fieldInfo.IsLiteral || fieldInfo.IsInitOnly)) ? Evaluation.DkmEvaluationResultFlags.ReadOnly : default(Evaluation.DkmEvaluationResultFlags));
            Evaluation.DkmEvaluationResultAccessType accessType;
            // The access bits are masked out and mapped onto four debugger levels; every
            // assembly-related combination, including FamANDAssem and FamORAssem, becomes
            // Internal, and anything unmatched, such as Public, becomes Public.
            switch (fieldInfo.Attributes & System.Reflection.FieldAttributes.FieldAccessMask)
            {
                case System.Reflection.FieldAttributes.Private:
                    accessType = Evaluation.DkmEvaluationResultAccessType.Private;
                    break;

                case System.Reflection.FieldAttributes.FamANDAssem:
                case System.Reflection.FieldAttributes.Assembly:
                case System.Reflection.FieldAttributes.FamORAssem:
                    accessType = Evaluation.DkmEvaluationResultAccessType.Internal;
                    break;

                case System.Reflection.FieldAttributes.Family:
                    accessType = Evaluation.DkmEvaluationResultAccessType.Protected;
                    break;

                default:
                    accessType = Evaluation.DkmEvaluationResultAccessType.Public;
                    break;
            }

            // Static fields are flagged Static; instance fields keep the default storage value.
            Evaluation.DkmEvaluationResultStorageType storageType = default(Evaluation.DkmEvaluationResultStorageType);
            if ((fieldInfo.Attributes & System.Reflection.FieldAttributes.Static) != 0)
            {
                storageType = Evaluation.DkmEvaluationResultStorageType.Static;
            }

            Evaluation.DkmEvaluationResultTypeModifierFlags typeModifierFlags = default(Evaluation.DkmEvaluationResultTypeModifierFlags);
            // Only Literal (const) fields get the Constant modifier; readonly fields are marked
            // ReadOnly above but not Constant.
            if ((fieldInfo.Attributes & System.Reflection.FieldAttributes.Literal) != 0)
            {
                typeModifierFlags = Evaluation.DkmEvaluationResultTypeModifierFlags.Constant;
            }

            // The declared type is the field's metadata type, while Create derives the runtime
            // type from the slot's actual value.
            return Create(
                typeSystem,
                declaredType: typeSystem.GetDkmType(fieldInfo.FieldType),
                slot: slot,
                frame: frame,
                evalFlags: evalFlags,
                category: Evaluation.DkmEvaluationResultCategory.Data,
                accessType: accessType,
                storageType: storageType,
                typeModifierFlags: typeModifierFlags);
        }

        /// <summary>
        /// Same shape as CreateForField, but the caller's flags and function-evaluation error code
        /// are carried in and extended instead of built from scratch.
        /// </summary>
        internal static VilEvaluationResult CreateForProperty(
            Evaluation.DkmEvaluationResultFlags evalFlags,
            int hrRealFuncEvalError,
            VilTypeSystem typeSystem,
            Ilrun.Slot slot,
            Debugger.Metadata.PropertyInfo propertyInfo, 
            Debugger.Metadata.MethodInfo getMethodInfo,
            CallStack.DkmStackWalkFrame frame)
        {
            // Caller-supplied flags are kept, and ReadOnly is added only when the property has no
            // setter.
            if (!propertyInfo.CanWrite)
            {
                evalFlags |= Evaluation.DkmEvaluationResultFlags.ReadOnly;
            }

            Evaluation.DkmEvaluationResultAccessType accessType;
            // Access and static-ness are taken from the getter method, not the property, using the
            // same mapping as fields.
            switch (getMethodInfo.Attributes & System.Reflection.MethodAttributes.MemberAccessMask)
            {
                case System.Reflection.MethodAttributes.Private:
                    accessType = Evaluation.DkmEvaluationResultAccessType.Private;
                    break;

                case System.Reflection.MethodAttributes.FamANDAssem:
                case System.Reflection.MethodAttributes.Assembly:
                case System.Reflection.MethodAttributes.FamORAssem:
                    accessType = Evaluation.DkmEvaluationResultAccessType.Internal;
                    break;

                case System.Reflection.MethodAttributes.Family:
                    accessType = Evaluation.DkmEvaluationResultAccessType.Protected;
                    break;

                default:
                    accessType = Evaluation.DkmEvaluationResultAccessType.Public;
                    break;
            }

            Evaluation.DkmEvaluationResultStorageType storageType = default(Evaluation.DkmEvaluationResultStorageType);
            if ((getMethodInfo.Attributes & System.Reflection.MethodAttributes.Static) != 0)
            {
                storageType = Evaluation.DkmEvaluationResultStorageType.Static;
            }

            // Property results use the Property category and no type modifiers, and carry the
            // caller's error code through to RealFuncEvalErrorCode.
            return Create(
                typeSystem,
                declaredType: typeSystem.GetDkmType(propertyInfo.PropertyType),
                slot: slot,
                frame: frame,
                evalFlags: evalFlags,
                category: Evaluation.DkmEvaluationResultCategory.Property,
                accessType: accessType,
                storageType: storageType,
                typeModifierFlags: 0,
                hrRealFuncEvalError: hrRealFuncEvalError);
        }

        internal static VilEvaluationResult CreateVoid(VilTypeSystem typeSystem, AssemblyResolver resolver, CallStack.DkmStackWalkFrame frame, Evaluation.DkmEvaluationResultFlags evalFlags)
        {
            // The resolver may return no void type; the (object) cast forces a reference
            // comparison, bypassing any overloaded equality on the metadata type, and a null type
            // leaves both runtime and declared types null.
            var voidType = resolver.GetBuiltInType(CorElementType.Void);
            var clrType = ((object)voidType != null) ? typeSystem.GetDkmType(voidType) : null;
            // No slot is passed, so no PersistentValue or address is produced; the result carries
            // the Void value flag, and ReadOnly is always added whatever flags the caller passed.
            return CreateInternal(
                typeSystem,
                null,
                frame,
                evalFlags | Evaluation.DkmEvaluationResultFlags.ReadOnly,
                Evaluation.DkmClrValueFlags.Void,
                Evaluation.DkmEvaluationResultCategory.Data,
                Evaluation.DkmEvaluationResultAccessType.None,
                Evaluation.DkmEvaluationResultStorageType.None,
                Evaluation.DkmEvaluationResultTypeModifierFlags.None,
                clrType,
                clrType,
                null,
                0,
                null,
                null);
        }

        /// <summary>
        /// Builds a result with no value, flagged Error, whose declared and runtime types are the
        /// requested result type when it can be resolved.
        /// </summary>
        internal static VilEvaluationResult CreateError(
            VilTypeSystem typeSystem,
            Debugger.Metadata.Type resultType,
            string error,
            CallStack.DkmStackWalkFrame frame,
            int hrRealFuncEvalError = 0,
            Evaluation.DkmEvaluationResultFlags evalFlags = default(Evaluation.DkmEvaluationResultFlags),
            Evaluation.DkmEvaluationResultCategory category = Evaluation.DkmEvaluationResultCategory.Data)
        {
            // A failure to resolve the result type is swallowed so an error result can still be
            // produced, just without a type.
            DkmClr.DkmClrType declaredType = null;
            if ((object)resultType != null)
            {
                try
                {
                    declaredType = typeSystem.GetDkmType(resultType);
                }
                catch (BinaryResolutionFailureException)
                {
                    // We may fail to compute a type name in this case.
                }
            }

            // The error message is passed as the host object, so callers find it in HostObject;
            // with no slot, CreateInternal never tries to read it as an address.
            return CreateInternal(
                typeSystem,
                null,
                frame,
                evalFlags,
                Evaluation.DkmClrValueFlags.Error,
                category,
                Evaluation.DkmEvaluationResultAccessType.None,
                Evaluation.DkmEvaluationResultStorageType.None,
                Evaluation.DkmEvaluationResultTypeModifierFlags.None,
                declaredType,
                declaredType,
                error,
                hrRealFuncEvalError);
        }

        /// <summary>
        /// Shared final step for every factory: derives the flags and address that depend on the
        /// live slot and the session, then builds the result, with runtimeType falling back to
        /// declaredType when null.
        /// </summary>
        private static VilEvaluationResult CreateInternal(
            VilTypeSystem typeSystem,
            Ilrun.Slot valueSlot,
            CallStack.DkmStackWalkFrame frame,
            Evaluation.DkmEvaluationResultFlags evalFlags,
            Evaluation.DkmClrValueFlags valueFlags,
            Evaluation.DkmEvaluationResultCategory category,
            Evaluation.DkmEvaluationResultAccessType accessType,
            Evaluation.DkmEvaluationResultStorageType storageType,
            Evaluation.DkmEvaluationResultTypeModifierFlags typeModifierFlags,
            DkmClr.DkmClrType runtimeType,
            DkmClr.DkmClrType declaredType,
            object hostObject,
            int hrRealFuncEvalError,
            ReadOnlyCollection<int> arrayDimensions = null,
            ReadOnlyCollection<int> arrayLowerBounds = null)
        {
            PersistentValue persistentValue = null;
            string alias = null;
            bool hasAddress = false;
            var addr = (ulong)0;

            ulong pNative = default(ulong);
            // In a minidump session every result is read-only, whatever the caller asked for.
            if (typeSystem.GlobalContext.IsMinidumpDebugging)
            {
                evalFlags |= Evaluation.DkmEvaluationResultFlags.ReadOnly;
            }

            // Null and missing slots skip all inspection below, leaving no PersistentValue, no
            // alias, no COM pointer and Address 0.
            if (valueSlot != null && !valueSlot.IsNull())
            {
                if (Ilrun.Utility.IsBuiltInType(valueSlot.GetTypeX()))
                {
                    evalFlags |= Evaluation.DkmEvaluationResultFlags.IsBuiltInType;
                }

                var vsglobalContext = typeSystem.GlobalContext;
                // Slots that are not ICorValueSlot, or that have no CorValue, get no object id,
                // COM pointer or debugger address and are marked Synthetic below.
                var corValue = (valueSlot as ICorValueSlot)?.CorValue;
                if (corValue != null)
                {
                    // Only heap values can carry an object id; an existing alias for this heap
                    // value also sets HasObjectId and is stored as Alias.
                    var corHeapValue = corValue.CastToHeapValue();
                    if (corHeapValue != null)
                    {
                        evalFlags |= Evaluation.DkmEvaluationResultFlags.CanHaveObjectId;
                        alias = vsglobalContext.DebugAliasManager.GetAliasForHeapValue(corHeapValue);
                        if (alias != null)
                        {
                            evalFlags |= Evaluation.DkmEvaluationResultFlags.HasObjectId;
                        }
                        // For COM objects the cached interface pointers are read into a
                        // one-element buffer, and the first is kept as NativeComPointer only when
                        // the returned count is positive; otherwise it stays 0.
                        var objValue = corHeapValue.CastToObjectValue() as CorObjectValue;
                        if (objValue != null && objValue.IsComObject)
                        {
                            int iUnknown;
                            var ipArray = new UInt64[1];
                            objValue.GetCachedInterfacePointers(false, 1, out iUnknown, ipArray);
                            if (iUnknown > 0)
                            {
                                pNative = ipArray[0];
                            }
                        }
                    }
                }
                else
                {
                    valueFlags |= Evaluation.DkmClrValueFlags.Synthetic;
                }

                // Wraps the slot so that this result owns it until Dispose.
                persistentValue = PersistentValue.Create(valueSlot);

                // Pointer values take their address from the integer host object built in Create;
                // strings are excluded, and a host object whose type is not one of the eight
                // integer codes leaves hasAddress false.
                if (hostObject != null && !(hostObject is string) && valueSlot.GetTypeX().IsPointer)
                {
                    switch (Debugger.Metadata.TypeExtensions.GetTypeCode(hostObject.GetType()))
                    {
                        case TypeCode.SByte:
                        case TypeCode.Int16:
                        case TypeCode.Int32:
                        case TypeCode.Int64:
                            addr = (ulong)Convert.ToInt64(hostObject);
                            hasAddress = true;
                            break;
                        case TypeCode.Byte:
                        case TypeCode.UInt16:
                        case TypeCode.UInt32:
                        case TypeCode.UInt64:
                            addr = Convert.ToUInt64(hostObject);
                            hasAddress = true;
                            break;
                    }
                }
                else if (corValue != null)
                {
                    // Other values use the debugger value's own address, and a zero address does
                    // not count as having one, unlike the pointer path.
                    addr = corValue.Address;
                    hasAddress = addr != 0;
                }
            }

            // HasAddress reads this flag back, so Address is meaningful only when the flag is set.
            if (hasAddress) evalFlags |= Evaluation.DkmEvaluationResultFlags.Address;

            return new VilEvaluationResult(
                value: persistentValue,
                evalFlags: evalFlags,
                valueFlags: valueFlags,
                frame: frame,
                category: category,
                accessType: accessType,
                storageType: storageType,
                typeModifierFlags: typeModifierFlags,
                runtimeType: runtimeType ?? declaredType,
                declaredType: declaredType,
                address: addr,
                nativeComPointer: pNative,
                alias: alias,
                hostObject: hostObject,
                hrRealFuncEvalError: hrRealFuncEvalError,
                arrayDimensions: arrayDimensions,
                arrayLowerBounds: arrayLowerBounds);
        }

        public void Dispose()
        {
            // Suppressing first means the finalizer never runs once Dispose has been called; the
            // null check and reset make repeated calls harmless.
            GC.SuppressFinalize(this);

            if (m_value != null)
            {
                m_value.Dispose();
                m_value = null;
            }
        }

        /// <summary>
        /// Alias for the value of the evaluation result. Can be null.
        /// </summary>
        public string Alias { get; internal set; }

        /// <summary>
        /// Null when the result holds no value or has been disposed.
        /// </summary>
        internal Ilrun.Slot Slot => m_value?.Slot;
        /// <summary>
        /// True for null values, void and error results, and any disposed result, since all of them
        /// leave m_value null.
        /// </summary>
        public bool IsNull => m_value == null;
        public bool HasAddress => (EvalFlags & Debugger.Evaluation.DkmEvaluationResultFlags.Address) != 0;
    }
}
