using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using Microsoft.MetadataReader;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using Ilrun;
namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// A collection of static methods used to work with the Microsoft.Samples.Debugging.CorDebug.NativeApi and
    /// Microsoft.Samples.Debugging.MdbgEngine interfaces.
    /// </summary>
    public static class CorDebugUtility
    {
        /// <summary>
        /// Converts a slot position (flat index into the array) into an array of indices into each dimension of the array.
        /// </summary>
        /// <param name="sArray">the slot that contains the array</param>
        /// <param name="pos">the slot position to decode</param>
        /// <returns>an array of indices into the dimensions of the array</returns>
        internal static int[] GetIndicesFromPosition(Ilrun.Slot sArray, int pos)
        {
            int[] dims = sArray.GetDimensions();
            int[] idimLowerBounds = sArray.GetLowerBounds();
            int[] indices = new int[dims.Length];
            int i = pos;
            for (int dim = 0; dim < indices.Length; ++dim)
            {
                int curDim = dims[indices.Length - 1 - dim];
                indices[indices.Length - 1 - dim] = (i % curDim) + idimLowerBounds[indices.Length - 1 - dim];
                i = (i - (i % curDim)) / curDim;
            }
            return indices;
        }

        /// <summary>
        /// Converts an array of indices into each dimension of an array into a slot position (flat index into the array).
        /// </summary>
        /// <param name="dims">the dimensions of the array</param>
        /// <param name="lowerBounds">the lower bounds of the array</param>
        /// <param name="indices">the array of indices into the dimensions of the array</param>
        /// <returns>the corresponding slot position</returns>
        internal static int GetPositionFromIndices(int[] dims, int[] lowerBounds, int[] indices)
        {
            int pos = 0;
            int mult = 1;
            for (int i = dims.Length - 1; i >= 0; --i)
            {
                int coord = indices[i] - lowerBounds[i];
                if (coord < 0 || coord >= dims[i])
                {
                    return -1;
                }
                pos += mult * coord;
                mult *= dims[i];
            }
            return pos;
        }

        /// <summary>
        /// It's handy to be able to check there are no neutered references in debug builds of the evaluator or breakpoint manager.
        /// Our tests would fail if uninstalled breakpoints left neutered references around, as would getting stale values
        /// to display for a locals or watch window. But we don't want to check this in release builds because it would slow
        /// the code down (explicitly checking can help us avoid very expensive throw/catch/rethrow implementations of the
        /// AccessViolationEvent to detect neutered behavior).
        /// </summary>
        [Conditional("DEBUG")]
        internal static void AssertNotNeutered(this Ilrun.Slot slot)
        {
            ICorValueSlot corValueSlot = slot as ICorValueSlot;
            if (corValueSlot != null)
            {
                corValueSlot.CorValue.AssertNotNeutered();
            }
        }

        internal static CorClass GetCorClassForTypeX(Type type)
        {
            CorModule module = Plumbing.GetAssemblyResolver(type).TryGetCorModule(type.Module);
            if (module == null)
            {
                return null;
            }
            CorClass @class = module.GetClassFromToken(type.MetadataToken);
            return @class;
        }

        internal static CorType GetCorTypeForTypeX(Type typeX)
        {
            if (typeX.IsArray || typeX.IsPointer || typeX.IsByRef)
            {
                CorType corTypeForTypeXOfElement = GetCorTypeForTypeX(typeX.GetElementType());
                if (corTypeForTypeXOfElement == null)
                {
                    return null;
                }
                int rank = 0;
                CorElementType elementType;
                if (typeX.IsArray)
                {
                    rank = typeX.GetArrayRank();
                    elementType = (rank == 1) ? CorElementType.ELEMENT_TYPE_SZARRAY : CorElementType.ELEMENT_TYPE_ARRAY;
                }
                else if (typeX.IsPointer)
                {
                    elementType = CorElementType.ELEMENT_TYPE_PTR;
                }
                else
                {
                    elementType = CorElementType.ELEMENT_TYPE_BYREF;
                }
                return corTypeForTypeXOfElement.GetArrayOrPointerType(rank, elementType);
            }
            var namedType = typeX;
            CorModule module = Plumbing.GetAssemblyResolver(typeX).TryGetCorModule(namedType.Module);
            if (module == null)
            {
                return null;
            }
            CorClass @class = module.GetClassFromToken(namedType.MetadataToken);
            Type[] typeParams = namedType.GetGenericArguments();
            CorType[] parameterValueTypes = new CorType[typeParams.Length];
            for (int i = 0; i < typeParams.Length; ++i)
            {
                parameterValueTypes[i] = GetCorTypeForTypeX(typeParams[i]);
                if (parameterValueTypes[i] == null)
                {
                    return null;
                }
            }
            return @class.GetParameterizedType(namedType.IsValueType ? CorElementType.ELEMENT_TYPE_VALUETYPE : CorElementType.ELEMENT_TYPE_CLASS, parameterValueTypes);
        }

        internal static CorFunction GetCorFunctionForMethodX(MethodBase method)
        {
            CorModule module = ((AssemblyResolver)LmrPlumbing.GetTypeUniverseForMethod(method)).TryGetCorModule(method.Module);
            if (module == null)
            {
                return null;
            }
            var token = new Token(method.MetadataToken);
            return module.GetFunctionFromToken(token.Value);
        }

        internal static bool IsPointer(CorValue value)
        {
            CorElementType type = value.Type;
            if (type != CorElementType.ELEMENT_TYPE_PTR)
            {
                return false;
            }
            return true;
        }

        internal static ICorValue GetCorValueForSlot(CorEval eval, Ilrun.Slot slot)
        {
            ICorValueSlot corValueSlot = slot as ICorValueSlot;
            if (corValueSlot != null)
            {
                return corValueSlot.CorValue;
            }
            var ps = slot as Ilrun.PlaceholderSlot;
            var conv = new CorValueMarshaler(eval, true);
            if (ps != null)
            {
                return conv.ConvertSlotToValue(ps.LoadIndirect());
            }
            return conv.ConvertSlotToValue(slot);
        }

        internal static CorAppDomain GetAppDomainForSlot(Ilrun.Slot slot)
        {
            return GetAppDomainForType(slot.GetTypeX());
        }

        internal static CorAppDomain GetAppDomainForType(Type type)
        {
            return ((AssemblyResolver)LmrPlumbing.GetTypeUniverseForType(type)).AppDomain;
        }

        internal static CorAppDomain GetAppDomainForAssembly(Microsoft.VisualStudio.Debugger.Metadata.Assembly assembly)
        {
            return ((AssemblyResolver)LmrPlumbing.GetTypeUniverseForAssembly(assembly)).AppDomain;
        }

        internal static CorAppDomain GetAppDomainForModule(Microsoft.VisualStudio.Debugger.Metadata.Module module)
        {
            return ((AssemblyResolver)LmrPlumbing.GetTypeUniverseForModule(module)).AppDomain;
        }

        internal static CorModule CorModule(this Microsoft.VisualStudio.Debugger.Metadata.Module module)
        {
            return ((AssemblyResolver)LmrPlumbing.GetTypeUniverseForModule(module)).TryGetCorModule(module);
        }

        internal static CorAppDomain GetCorAppDomainForCorFrame(CorFrame frame)
        {
            return frame.Function.Module.Assembly.AppDomain;
        }

        /// <summary>
        /// Get a GUID that we can use to determine if two modules come from the same compilation
        /// </summary>
        internal static Guid GetGuidFromCorModule(CorModule module)
        {
            // It is critical that we get the real MVID, not the weak one
            // from PDBs, since the Edit-and-Continue replacment module
            // will have a weak MVID matching the original PDB's version,
            // whereas the real FrameworkAssemblyIdentity::Mvid value will
            // be the updated one.

            using (var disp = new ComDisposer())
            {
                int hr;
                Guid mvid;
                IMetadataImport pMetadataImport = module.GetMetadataImport();
                disp.Add(pMetadataImport);
                pMetadataImport.GetScopeProps(null, 0, out hr, out mvid);
                return mvid;
            }
        }

        /// <summary>
        /// Obtain the AssemblyName for an assembly whose manifest is the given module. We do this
        /// by querying for the properties of the assembly in the metadata.
        /// </summary>
        /// <param name="manifestModule">the module of an assembly being queried</param>
        /// <param name="metadataFile">the file containing the metadata (used to access wimdows runtime assembly names)</param>
        internal static AssemblyName GetAssemblyNameFromManifest(CorModule manifestModule, System.Reflection.Adds.MetadataFile metadataFile)
        {
            // The manifest module is where the assembly-level metadata is stored, so just get the properties
            // of the assembly that it defines.

            using (var disp = new ComDisposer())
            {
                Microsoft.MetadataReader.IMetadataAssemblyImport pMetadataAssemblyImport = (Microsoft.MetadataReader.IMetadataAssemblyImport)manifestModule.GetMetadataImport();
                disp.Add(pMetadataAssemblyImport);

                int assemblyToken;
                pMetadataAssemblyImport.GetAssemblyFromScope(out assemblyToken);
                if (assemblyToken == Token.Nil)
                {
                    throw new Ilrun.AssertedInterpreterExecutionException("Getting the assembly name requires the manifest module");
                }
                return AssemblyNameHelper.GetAssemblyName((Microsoft.MetadataReader.IMetadataImport)pMetadataAssemblyImport, new Token(assemblyToken), metadataFile);
            }
        }

        public static CorElementType GetCorElementType(Type type)
        {
            if (type.IsValueType)
            {
                return Ilrun.Utility.GetRawElementType(type);
            }
            else if (type.IsFunctionPointer)
            {
                return CorElementType.ELEMENT_TYPE_FNPTR;
            }
            else if (type.IsPointer)
            {
                return CorElementType.ELEMENT_TYPE_PTR;
            }
            else if (type.IsByRef)
            {
                return CorElementType.ELEMENT_TYPE_BYREF;
            }
            else if (type.IsArray)
            {
                if (LmrPlumbing.IsVector(type))
                {
                    return CorElementType.ELEMENT_TYPE_SZARRAY;
                }
                else
                {
                    return CorElementType.ELEMENT_TYPE_ARRAY;
                }
            }
            else
            {
                return CorElementType.ELEMENT_TYPE_CLASS;
            }
        }

        internal static byte[] GetRawBytesFromByteArray(CorValue bytes)
        {
            ICorArrayValue bytesArray = bytes.CastToReferenceValue().Dereference().CastToArrayValue();
            int[] byteDims = bytesArray.GetDimensions();
            var rgb = new byte[byteDims[0]];
            if (byteDims[0] > 0)
            {
                ICorValue elem0 = bytesArray.GetElementAtPosition(0);
                bytes.AppDomain.Process.ReadMemory(elem0.Address, rgb);
            }
            return rgb;
        }

        /// <summary>
        /// Copy the raw value of one slot to another slot. We do this by getting all instance fields of
        /// the first slot and setting the value of that field on the corvalue so that we can copy
        /// the raw bits of inheritted fields which would not be accessible if we copy at only the C# level.
        /// </summary>
        /// <param name="sTo">the slot to copy into (must contain a CorValue to copy to)</param>
        /// <param name="sFrom">the slot to copy from (must contain a CorValue to copy from)</param>
        internal static void CopySlot(Ilrun.Slot sTo, Ilrun.Slot sFrom)
        {
            var toValueSlot = sTo as ICorValueSlot;
            var fromValueSlot = sFrom as ICorValueSlot;
            var destinationCorValue = toValueSlot.CorValue as CorValue;
            var sourceCorValue = fromValueSlot.CorValue as CorValue;

            var fields = Ilrun.Utility.GetAllInstanceFields(sTo.GetTypeX());
            var fieldValues = new Dictionary<FieldInfo, CorValue>(fields.Count);
            foreach (FieldInfo fi in fields)
            {
                var src = (ICorValue)CorValueUtility.GetFieldValue(sourceCorValue.CastToObjectValue(), fi);
                fieldValues.Add(fi, (CorValue)src);
            }

            MarshalComplexObjectDataHelper(destinationCorValue, fieldValues);
        }

        /// <summary>
        /// Instead of setting the value of the toValue, set that of it's various fields.
        /// It is okay to do this because ValueType cannot contain their own type (recursively).
        /// This can only contains other ValueTypes or fields of reference type that we will shallow set.
        /// </summary>
        /// <param name="destination">the destination value's location to set to</param>
        /// <param name="fieldValues">the field values to set when copying a value</param>
        internal static void MarshalComplexObjectDataHelper(CorValue destination, IDictionary<FieldInfo, CorValue> fieldValues)
        {
            foreach (var entry in fieldValues)
            {
                SetField(destination, entry.Key, entry.Value);
            }
        }

        internal static void SetField(CorValue instanceAsCorValue, FieldInfo field, CorValue valueAsCorValue)
        {
            ICorReferenceValue instanceAsReferenceValue = instanceAsCorValue.CastToReferenceValue();
            if (instanceAsReferenceValue != null)
            {
                if (instanceAsReferenceValue.IsNull)
                {
                    throw new Ilrun.InterpreterExecutionException("Can't set field on null object reference");
                }
                instanceAsCorValue = (CorValue)instanceAsReferenceValue.Dereference();
            }
            var instanceAsBoxValue = instanceAsCorValue.CastToBoxValue() as CorBoxValue;
            if (instanceAsBoxValue != null)
            {
                instanceAsCorValue = (CorValue)instanceAsBoxValue.GetObject();
            }
            ICorObjectValue instanceAsObjectValue = instanceAsCorValue.CastToObjectValue();

            CorValue destinationAsCorValue = (CorValue)CorValueUtility.GetFieldValue(instanceAsObjectValue, field);

            CorReferenceValue destinationAsReferenceValue;
            try
            {
                destinationAsReferenceValue = (CorReferenceValue)destinationAsCorValue.CastToReferenceValue();
            }
            catch (InvalidCastException)
            {
                throw;
            }

            if (destinationAsReferenceValue != null)
            {
                // since we are replacing the value of the reference,
                // if we store the handle value in the address field of the reference
                // to the reference, we won't disconnect the source any longer
                var replacementReferenceValue = valueAsCorValue.CastToReferenceValue();
                destinationAsReferenceValue.Value = replacementReferenceValue.Value;
            }
            else
            {
                Byte[] valueAsBytes;
                ICorReferenceValue valueAsReferenceValue = valueAsCorValue.CastToReferenceValue();
                if (valueAsReferenceValue != null)
                {
                    if (((CorReferenceValue)valueAsReferenceValue).IsHandle)
                    {
                        var valueAsBoxValue = valueAsReferenceValue.Dereference().CastToBoxValue();
                        if (valueAsBoxValue == null)
                        {
                            throw new Ilrun.InterpreterExecutionException("Value cannot be marshaled to a real value");
                        }
                        ICorObjectValue @object = valueAsBoxValue.GetObject();
                        Type fieldType = field.FieldType;
                        if (!fieldType.IsPrimitive && !fieldType.IsEnum && !fieldType.IsPointer)
                        {
                            var fields = Ilrun.Utility.GetAllInstanceFields(fieldType);
                            var fieldValues = new Dictionary<FieldInfo, CorValue>(fields.Count);
                            foreach (FieldInfo fi in fields)
                            {
                                var src = (ICorValue)CorValueUtility.GetFieldValue(@object, fi);
                                fieldValues.Add(fi, (CorValue)src);
                            }

                            MarshalComplexObjectDataHelper(destinationAsCorValue, fieldValues);
                            return;
                        }
                        else
                        {
                            var valueAsGenericBoxValue = @object.CastToGenericValue() as CorGenericValue;
                            if (valueAsGenericBoxValue == null)
                            {
                                throw new Ilrun.InterpreterExecutionException("Value cannot be marshaled to a real value");
                            }
                            valueAsBytes = valueAsGenericBoxValue.GetValueAsByteArray();
                        }
                    }
                    else
                    {
                        valueAsBytes = destinationAsCorValue.Size == 4 ? BitConverter.GetBytes((Int32)valueAsReferenceValue.Value) : BitConverter.GetBytes(valueAsReferenceValue.Value);
                    }
                }
                else
                {
                    var valueAsGeneric = valueAsCorValue.CastToGenericValue() as CorGenericValue;
                    if (valueAsGeneric == null)
                    {
                        throw new Ilrun.InterpreterExecutionException("Value cannot be marshaled to a real value");
                    }
                    valueAsBytes = valueAsGeneric.GetValueAsByteArray();
                }
                ((CorGenericValue)destinationAsCorValue.CastToGenericValue()).SetValueAsByteArray(valueAsBytes);
            }
        }

        /// <summary>
        /// Determine whether the given type or any type it contains is synthetic (i.e. belongs to an assembly
        /// dynamically loaded into the DTE debuggee to help us in our evaluation of expressions)
        /// </summary>
        /// <param name="type">the type we are examining</param>
        /// <returns>true iff the type is synthetic</returns>
        public static bool IsSyntheticType(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            AssemblyResolver resolver = Plumbing.GetAssemblyResolver(type);
            if (resolver == null)
            {
                return true;
            }
            while (type.HasElementType)
            {
                type = type.GetElementType();
            }
            if (resolver.IsSyntheticAssembly(type.Assembly))
            {
                return true;
            }
            if (type.IsGenericType
                && !type.IsGenericTypeDefinition)
            {
                foreach (var g in type.GetGenericArguments())
                {
                    if (IsSyntheticType(g))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Determine whether the given method or any type it contains is synthetic (i.e. belongs to an assembly
        /// dynamically loaded into the DTE debuggee to help us in our evaluation of expressions)
        /// </summary>
        /// <param name="method">a method we are examining</param>
        /// <returns>true iff the method is synthetic</returns>
        public static bool IsSyntheticMethod(MethodBase method)
        {
            if (IsSyntheticType(method.DeclaringType))
            {
                return true;
            }
            if (method.IsGenericMethod
                && !method.IsGenericMethodDefinition)
            {
                foreach (var g in method.GetGenericArguments())
                {
                    if (IsSyntheticType(g))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
