/*
 * Wraps raw debugger values so that a value and its exact type are bound to a chosen application
 * domain, and wraps the runtime's debugging objects for domains, assemblies, call chains and
 * compiled code. AgileValueFactory picks a wrapper class from the kind of raw value. Each
 * wrapper's constructor calls ConvertType, which rebuilds the value's type inside the target
 * domain by looking up its module by name and its class by metadata token. Children that wrappers
 * hand out, such as fields, elements, dereferenced targets and handles, go back through the
 * factory or a wrapper constructor with the same domain, so they stay bound to it too. The Cor*
 * wrappers at the end keep their raw COM interface and turn its out-parameter calls into
 * properties and arrays.
 */
#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection.Adds;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    using Ilrun;
    #region AgileValue classes

    /// <summary>
    /// A general agile value that is not within an AppDomain
    /// </summary>
    internal class AgileValueBase : ICorValue
    {
        /// <summary>
        /// The raw value every member forwards to; the Cast* calls on it decide which views this
        /// wrapper reports.
        /// </summary>
        protected CorValue m_value;
        /// <summary>
        /// The domain that this wrapper and every value it hands out are bound to, which need not
        /// be the raw value's own domain.
        /// </summary>
        protected CorAppDomain m_appDomain;
        /// <summary>
        /// Computed once in the constructor and never refreshed, so ExactType and LmrType always
        /// describe the type as rebuilt in m_appDomain.
        /// </summary>
        private CorType m_type;

        /// <summary>
        /// Type conversion runs eagerly here, so wrapping a value whose module cannot be found in
        /// the target domain throws at construction rather than on first use.
        /// </summary>
        internal AgileValueBase(CorValue rawValue, CorAppDomain appDomain)
        {
            m_value = rawValue;
            m_appDomain = appDomain;
            m_type = ConvertType(rawValue.ExactType, appDomain);
        }

        /// <summary>
        /// Exposes the raw value so the factory can unwrap an agile value before wrapping it again
        /// for another domain.
        /// </summary>
        internal CorValue InternalValue
        {
            get
            {
                return m_value;
            }
        }

        /// <summary>
        /// Forwards to the raw value, so the wrapper counts as neutered whenever its underlying
        /// value does.
        /// </summary>
        public void AssertNotNeutered()
        {
            m_value.AssertNotNeutered();
        }

        /// <summary>
        /// Finds the module with the same name in the target domain's resolver. It throws
        /// ModuleNotInAppDomainException when none is loaded there.
        /// </summary>
        protected static CorModule ConvertModule(CorModule m, CorAppDomain target)
        {
            // In-memory and dynamic modules are rejected up front, because the lookup below goes
            // only by module name.
            if (m.IsInMemory || m.IsDynamic)
            {
                throw new ModuleNotInAppDomainException();
            }
            CorModule converted = Plumbing.GetAssemblyResolver(target).TryGetCorModule(m.Name);
            if (converted == null)
            {
                throw new ModuleNotInAppDomainException();
            }
            return converted;
        }


        /// <summary>
        /// Rebuilds rawType inside target and returns it as a CorType. For example, a domain-0
        /// List&lt;int&gt;[] takes the SZARRAY case, converts List&lt;int&gt; through the CLASS
        /// case (module by name, class by token, int through GetBuiltInType), applies
        /// MakeGenericType and then MakeArrayType.
        /// </summary>
        public static CorType ConvertType(CorType rawType, CorAppDomain target)
        {
            CorType corTypeResult = null;
            // Domain id 0 marks a type with no domain of its own, so it is rebuilt piece by piece
            // from its element kind. Types that belong to a domain go through ConvertSystemType
            // instead.
            if (rawType.AppDomain.Id == 0) // Constructed Type
            {
                AssemblyResolver targetResolver = Plumbing.GetAssemblyResolver(target);
                // The type parameters serve as the element type for BYREF, PTR and the array
                // kinds, and as the generic arguments for CLASS and VALUETYPE.
                List<CorType> args = new List<CorType>();
                foreach (CorType typeArg in rawType.TypeParameters)
                {
                    args.Add(typeArg);
                }

                // Each compound kind converts its single parameter recursively and then reapplies
                // the same constructor, so nesting such as int*[] unwinds one level per call.
                switch (rawType.Type)
                {
                    case CorElementType.BYREF:
                        return CorDebugUtility.GetCorTypeForTypeX(ConvertType(args[0], target).LmrType.MakeByRefType());

                    case CorElementType.PTR:
                        return CorDebugUtility.GetCorTypeForTypeX(ConvertType(args[0], target).LmrType.MakePointerType());

                    case CorElementType.SZARRAY:
                        return CorDebugUtility.GetCorTypeForTypeX(ConvertType(args[0], target).LmrType.MakeArrayType());

                    case CorElementType.ARRAY:
                        // A multi-dimensional array keeps its rank. For example, rank 2 yields the
                        // target's element type with MakeArrayType(2).
                        return CorDebugUtility.GetCorTypeForTypeX(ConvertType(args[0], target).LmrType.MakeArrayType(rawType.Rank));

                    case CorElementType.VOID:
                    case CorElementType.BOOLEAN:
                    case CorElementType.CHAR:
                    case CorElementType.I1:
                    case CorElementType.I2:
                    case CorElementType.I4:
                    case CorElementType.I8:
                    case CorElementType.U1:
                    case CorElementType.U2:
                    case CorElementType.U4:
                    case CorElementType.U8:
                    case CorElementType.R4:
                    case CorElementType.R8:
                    case CorElementType.I:
                    case CorElementType.U:
                    case CorElementType.OBJECT:
                    case CorElementType.STRING:
                        // Built-in element kinds need no module lookup; the target resolver
                        // supplies them directly.
                        return CorDebugUtility.GetCorTypeForTypeX(targetResolver.GetBuiltInType(rawType.Type));

                    case CorElementType.CLASS:
                    case CorElementType.VALUETYPE:
                        {
                            //validate instantiated class with the debugee's own type system
                            CorClass corClass = rawType.Class;
                                // The class's module is first mapped into the target by name (this
                                // throws if absent), then resolved to a metadata module in the
                                // target's type universe.
                                CorModule corModule = corClass.Module;
                                Module lmrModule = targetResolver.ResolveModule(ConvertModule(corModule, target));
                                // The class token is reused unchanged in the target module, which
                                // relies on the same module being loaded there.
                                Token cls = new Token(corClass.Token);
                                Microsoft.VisualStudio.Debugger.Metadata.Type[] typeArgs = new Microsoft.VisualStudio.Debugger.Metadata.Type[args.Count];
                                // Every generic argument is converted first, so a failure in any
                                // argument throws before the outer type is built.
                                for (int i = 0; i < typeArgs.Length; i++)
                                {
                                    typeArgs[i] = ConvertType(args[i], target).LmrType;
                                }
                                // The System.Array class from the target's system assembly, when
                                // it carries type parameters, is turned into a single-dimension
                                // array of its first parameter rather than a generic
                                // instantiation.
                                if (targetResolver.GetSystemAssembly().ManifestModule.Equals(lmrModule) && lmrModule.ResolveType((int)cls).FullName.Equals("System.Array") && args != null && args.Count > 0)
                                {
                                    return CorDebugUtility.GetCorTypeForTypeX(ConvertType(args[0], target).LmrType.MakeArrayType());
                                }
                                else
                                {
                                    // Without type parameters this is the plain type definition
                                    // from the target module. With them, it is instantiated over
                                    // the arguments converted above.
                                    Microsoft.VisualStudio.Debugger.Metadata.Type systemType = lmrModule.ResolveType((int)cls);
                                    if (typeArgs.Length > 0)
                                    {
                                        systemType = systemType.MakeGenericType(typeArgs);
                                    }
                                    return CorDebugUtility.GetCorTypeForTypeX(systemType);
                                }
                            }

                        // Any other element kind cannot be rebuilt and ends the conversion with an
                        // exception.
                        default:
                            throw new InterpreterExecutionException();
                    }
            }
            else
            {
                // Types that already belong to a domain keep their metadata shape, and only their
                // leaves are re-resolved in the target's universe.
                Microsoft.VisualStudio.Debugger.Metadata.Type systemType = rawType.LmrType;
                AssemblyResolver targetResolver = Plumbing.GetAssemblyResolver(target);
                corTypeResult = CorDebugUtility.GetCorTypeForTypeX(ConvertSystemType(systemType, targetResolver));
                return corTypeResult;
            }
        }

        /// <summary>
        /// Strips array, pointer, by-ref and generic layers recursively, re-resolves the innermost
        /// definitions in targetUniverse, then reapplies the layers in the same order.
        /// </summary>
        static private  Microsoft.VisualStudio.Debugger.Metadata.Type ConvertSystemType(Microsoft.VisualStudio.Debugger.Metadata.Type rawType, ITypeUniverse targetUniverse)
        {
            // Single-dimension zero-based vectors are tested before general arrays, so they come
            // back as MakeArrayType() rather than as a rank-1 multi-dimensional array.
            if (LmrPlumbing.IsVector(rawType))
            {
                return ConvertSystemType(rawType.GetElementType(), targetUniverse).MakeArrayType();
            }
            else if (rawType.IsArray)
            {
                return ConvertSystemType(rawType.GetElementType(), targetUniverse).MakeArrayType(rawType.GetArrayRank());
            }
            else if (rawType.IsPointer)
            {
                return ConvertSystemType(rawType.GetElementType(), targetUniverse).MakePointerType();
            }
            else if (rawType.IsByRef)
            {
                return ConvertSystemType(rawType.GetElementType(), targetUniverse).MakeByRefType();
            }
            else if (rawType.IsGenericType && !rawType.IsGenericTypeDefinition)
            {
                // Arguments are replaced in place in the array GetGenericArguments returned. The
                // generic definition itself then reaches the final branch through the recursive
                // call.
                Microsoft.VisualStudio.Debugger.Metadata.Type[] genericArguments = rawType.GetGenericArguments();
                for (int i = 0; i < genericArguments.Length; i++)
                {
                    genericArguments[i] = ConvertSystemType(genericArguments[i], targetUniverse);
                }
                return ConvertSystemType(rawType.GetGenericTypeDefinition(), targetUniverse).MakeGenericType(genericArguments);
            }
            else
            {
                ITypeUniverse currentUniverse = LmrPlumbing.GetTypeUniverseForType(rawType);
                if (currentUniverse == targetUniverse)
                {
                    return rawType;
                }
                // Leaf types are looked up by metadata token in the same-named module of the
                // target's universe, so that module must be loaded there for this to resolve.
                AssemblyResolver targetResolver = (AssemblyResolver)targetUniverse;
                CorModule sourceModule = ((AssemblyResolver)currentUniverse).TryGetCorModule(rawType.Module);
                return targetResolver.ResolveModule(ConvertModule(sourceModule, targetResolver.AppDomain)).ResolveType(((MemberInfo)rawType).MetadataToken);
            }
        }

        /// <summary>
        /// The app domain that the value is in
        /// </summary>
        public CorAppDomain AppDomain
        {
            get
            {
                return m_appDomain;
            }
        }


        public ulong Address
        {
            get
            {
                return m_value.Address;
            }
        }

        /// <summary>
        /// Always false: every agile wrapper stands for a real value in the debuggee.
        /// </summary>
        public bool IsSynthetic
        {
            get
            {
                return false;
            }
        }

        public int Size
        {
            get
            {
                return m_value.Size;
            }
        }

        /// <summary>
        /// Returns the domain-converted type, not the raw value's own ExactType.
        /// </summary>
        public CorType ExactType
        {
            get
            {
                return m_type;
            }
        }

        public Microsoft.VisualStudio.Debugger.Metadata.Type LmrType
        {
            get
            {
                return m_type.LmrType;
            }
        }

        public CorElementType Type
        {
            get
            {
                return m_value.Type;
            }
        }

        /// <summary>
        /// A non-null result requires both that the raw value supports the view and that this
        /// wrapper class implements the interface. For example, an AgileReferenceValue returns null
        /// here because it does not implement ICorHeapValue. The same rule holds for every Cast*
        /// method below.
        /// </summary>
        public ICorHeapValue CastToHeapValue()
        {
            if (m_value.CastToHeapValue() != null)
            {
                return this as ICorHeapValue;
            }
            return null;
        }

        public ICorArrayValue CastToArrayValue()
        {
            if (m_value.CastToArrayValue() != null)
            {
                return this as ICorArrayValue;
            }
            return null;
        }

        public ICorStringValue CastToStringValue()
        {
            if (m_value.CastToStringValue() != null)
            {
                return this as ICorStringValue;
            }
            return null;
        }

        public ICorBoxValue CastToBoxValue()
        {
            if (m_value.CastToBoxValue() != null)
            {
                return this as ICorBoxValue;
            }
            return null;
        }

        public ICorObjectValue CastToObjectValue()
        {
            if (m_value.CastToObjectValue() != null)
            {
                return this as ICorObjectValue;
            }
            return null;
        }

        public ICorReferenceValue CastToReferenceValue()
        {
            if (m_value.CastToReferenceValue() != null)
            {
                return this as ICorReferenceValue;
            }
            return null;
        }

        public ICorHandleValue CastToHandleValue()
        {
            if (m_value.CastToHandleValue() != null)
            {
                return this as ICorHandleValue;
            }
            return null;
        }

        public ICorGenericValue CastToGenericValue()
        {
            if (m_value.CastToGenericValue() != null)
            {
                return this as ICorGenericValue;
            }
            return null;
        }


        /// <summary>
        /// Throwing counterpart of TryCreateHandle: a null handle becomes an
        /// InterpreterExecutionException.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "CreateHandle")]
        public virtual ICorHandleValue CreateHandle(CorDebugHandleType type)
        {
            ICorHandleValue handle = TryCreateHandle(type);
            if (handle == null)
            {
                throw new InterpreterExecutionException("CreateHandle() failed");
            }
            return handle;
        }


        /// <summary>
        /// Asks the raw heap value for a handle of the requested type and wraps any result as an
        /// AgileHandleValue in this wrapper's domain. A null from the runtime passes through as
        /// null.
        /// </summary>
        public virtual ICorHandleValue TryCreateHandle(CorDebugHandleType type)
        {
            CorValue newValue = (CorValue)m_value.CastToHeapValue().TryCreateHandle(type);
            if (newValue != null)
            {
                return new AgileHandleValue(newValue, m_appDomain);
            }
            return null;
        }
    }


    /// <summary>
    /// An Agile object value.  This object will no longer be neutered by a
    /// continue since it is tied to a specific app domain.  An agile object
    /// can have its fields accessed like a typical object value.
    /// </summary>
    internal class AgileObjectValue : AgileValueBase, ICorObjectValue
    {
        internal AgileObjectValue(CorValue rawValue, CorAppDomain appDomain)
            : base(rawValue, appDomain)
        {
        }

        /// <summary>
        /// Returns the raw heap value's handle. A raw value that is not a heap value makes this
        /// throw.
        /// </summary>
        public HeapValueHandle GetHeapValueHandle()
        {
            ICorHeapValue heapValue = m_value.CastToHeapValue();
            if (heapValue != null)
            {
                return heapValue.GetHeapValueHandle();
            }
            throw new AssertedInterpreterExecutionException("Underlying value should be a heap value");
        }

        /// <summary>
        /// Returns an array of the stack frames that were unwound
        /// during an exception being thrown.
        /// </summary>
        /// <param name="maxFrames">the maximum number of frames to return</param>
        /// <returns>returns an array of stack frames</returns>
        public CorDebugExceptionObjectStackFrame[] GetExceptionStackTrace(Int32 maxFrames)
        {
            return m_value.CastToObjectValue().GetExceptionStackTrace(maxFrames);
        }

        /// <summary>
        /// Determines if the current object supports the
        /// exception stack trace property
        /// </summary>
        public bool SupportsExceptionStackTrace
        {
            get
            {
                return m_value.CastToObjectValue().SupportsExceptionStackTrace;
            }
        }


        /// <summary>
        /// Reads an instance field named by reflection metadata by translating it to a CorClass and
        /// token, then delegating to the token overload.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "rawFieldValue")]
        public Ilrun.HResult TryGetFieldValue(FieldInfo field, out ICorValue result)
        {
         // The resolver is taken from the raw value's own domain, not from m_appDomain.
         AssemblyResolver resolver = Plumbing.GetAssemblyResolver(m_value.AppDomain);
            // Finds the debugger module behind the field's declaring type in whatever universe the
            // FieldInfo came from.
            CorModule m = ((AssemblyResolver)LmrPlumbing.GetTypeUniverseForField(field)).TryGetCorModule(field.DeclaringType.Module);
            // When the value lives in a real domain, the module is swapped for the same-named
            // module there, so the class token below is resolved in the value's own domain.
            if (resolver.AppDomain.Id != 0)
            {
                m = ConvertModule(m, resolver.AppDomain);
            }
            // The declaring type's token selects the class, so fields inherited from a base type
            // are read through the class that declares them.
            CorClass cls = m.GetClassFromToken(field.DeclaringType.MetadataToken);
            return TryGetFieldValue(cls, field.MetadataToken, out result);
        }

        /// <summary>
        /// On S_OK the raw field value is wrapped for m_appDomain. On any other HRESULT, result is
        /// null and the code is returned unchanged for the caller to inspect.
        /// </summary>
        public Ilrun.HResult TryGetFieldValue(CorClass cls, int token, out ICorValue result)
        {
            ICorValue resultLayout;
            Ilrun.HResult hr = m_value.CastToObjectValue().TryGetFieldValue(cls,token,out resultLayout);
            if(hr == HResult.S_OK)
            {
                result = AgileValueFactory.CreateAgileValue((CorValue)resultLayout, m_appDomain);
                return hr;
            }
            result= null;
            return hr;
        }
    }

    /// <summary>
    /// Wraps a reference value. IsNull, Value and SetValue forward directly, while the dereferenced
    /// target is wrapped again in the same domain.
    /// </summary>
    internal class AgileReferenceValue : AgileValueBase, ICorReferenceValue
    {
        internal AgileReferenceValue(CorValue rawValue, CorAppDomain appDomain)
            : base(rawValue, appDomain)
        {
        }

        public bool IsNull
        {
            get
            {
                return m_value.CastToReferenceValue().IsNull;
            }
        }
        public Int64 Value
        {
            get
            {
                return m_value.CastToReferenceValue().Value;
            }
        }

        /// <summary>
        /// The target object is passed through the factory, so it gets a wrapper matching its own
        /// kind.
        /// </summary>
        public ICorValue Dereference()
        {
            return AgileValueFactory.CreateAgileValue(m_value.CastToReferenceValue().Dereference(),m_appDomain);
        }

        /// <summary>
        /// Always reports S_OK. Failures inside Dereference surface as exceptions, not as an
        /// HRESULT.
        /// </summary>
        public Ilrun.HResult TryDereference(out ICorValue result)
        {
            result = Dereference();
            return HResult.S_OK;
        }

        /// <summary>
        /// Writes a new address into the raw reference in the debuggee.
        /// </summary>
        public void SetValue(Int64 address)
        {
            m_value.CastToReferenceValue().SetValue(address);
        }
    }

    /// <summary>
    /// A ICorHandleValue that has been converted to being an agile value
    /// </summary>
    sealed internal class AgileHandleValue : AgileReferenceValue, ICorHandleValue
    {
        /// <summary>
        /// Extends the reference wrapper, so a handle can also be dereferenced and tested for null.
        /// </summary>
        internal AgileHandleValue(CorValue rawValue, CorAppDomain appDomain)
            : base(rawValue, appDomain)
        {
        }

        /// <summary>
        /// Gets the HandleType value for the handle value
        /// </summary>
        public CorDebugHandleType HandleType
        {
            get
            {
                return m_value.CastToHandleValue().HandleType;
            }
        }


        /// <summary>
        /// Destroys the object related to the handle.
        /// </summary>
        public void Dispose()
        {
            // Forwards to the raw handle's Dispose, which applies to the underlying handle and not
            // just this wrapper.
            m_value.CastToHandleValue().Dispose();
        }
    }

    /// <summary>
    /// An agile array.  This array will not be neutered and it can be used across
    /// app domain boundaries.
    /// </summary>
    internal class AgileArrayValue: AgileValueBase, ICorArrayValue 
    {
        internal AgileArrayValue(CorValue rawValue, CorAppDomain appDomain)
            : base(rawValue, appDomain)
        {
        }

        /// <summary>
        /// Returns the number of elements in the array
        /// </summary>
        public Int32 Count
        {
            get
            {
                return m_value.CastToArrayValue().Count;
            }
        }

        /// <summary>
        /// Returns the dimensions of the array
        /// </summary>
        /// <returns>returns an array of dimensions</returns>
        public Int32[] GetDimensions()
        {
            return m_value.CastToArrayValue().GetDimensions();
        }

        /// <summary>
        /// Gets the element at a one dimensional index within the
        /// array of elements.  The indices are not adjusted for
        /// base indices, so the lowest index is always zero.
        /// </summary>
        /// <param name="index">the index number in the array</param>
        /// <returns>returns an ICorValue located at the given position</returns>
        public ICorValue GetElementAtPosition(Int32 index)
        {
            // Element values are wrapped in this array's domain, so elements of a converted array
            // are converted too.
            return AgileValueFactory.CreateAgileValue(m_value.CastToArrayValue().GetElementAtPosition(index), m_appDomain);
        }

        /// <summary>
        /// Gets an element in an array at multiple indices
        /// </summary>
        /// <param name="indices">the indices, one per dimension, to index into the array</param>
        /// <returns>returns the ICorValue at the given indices</returns>
        public ICorValue GetElement(Int32[] indices)
        {
            return AgileValueFactory.CreateAgileValue(m_value.CastToArrayValue().GetElement(indices), m_appDomain);
        }

        /// <summary>
        /// Returns the base indices for the arrays.  If there
        /// are no base indices then null will be returned.
        /// 
        /// The length of the array of base indices will be
        /// same as the rank of the array
        /// </summary>
        /// <returns>an array of base indices</returns>
        public Int32[] GetBaseIndicies()
        {
            return m_value.CastToArrayValue().GetBaseIndicies();
        }

        /// <summary>
        /// Fills the caller's buffer with the dimensions of the raw array value.
        /// </summary>
        public void GetDimensions(UInt32 cdim, UInt32[] dims)
        {
            Int32[] dimensions = m_value.CastToArrayValue().GetDimensions();
            for (int i = 0; i < cdim && i < dimensions.Length; i++)
            {
                dims[i] = (UInt32)dimensions[i];
            }
        }

        /// <summary>
        /// Determines if the array has base indices.
        /// If this is true then the GetBaseIndices method
        /// can be used to get an array of base indices, one
        /// for each array dimension.
        /// </summary>
        public bool HasBaseIndicies
        {
            get { return m_value.CastToArrayValue().HasBaseIndicies; }
        }

        /// <summary>
        /// Returns the rank of the array
        /// </summary>
        public Int32 Rank
        {
            get
            {
                return m_value.CastToArrayValue().Rank;
            }
        }


    }

    /// <summary>
    /// This wrapper class holds a primitive that has been placed in an agile
    /// holder.  The agileObject holds the raw value, but the data is now thread safe
    /// since the agile object's value cannot be changed by other apartments.
    /// </summary>
    internal class AgilePrimitiveValue:AgileObjectValue,ICorGenericValue
    {
        /// <summary>
        /// Creates a new ICorValue Wrapper given a live ICorValue
        /// </summary>
        /// <param name="value">the value to wrapper</param>
        /// <param name="appDomain">the app domain in which the value lives</param>
        internal AgilePrimitiveValue(CorValue value, CorAppDomain appDomain)
            : base(value, appDomain)
        {
        }

        /// <summary>
        /// Gets the value of the generic value as a byte array
        /// </summary>
        /// <returns>an array of bytes from reading the raw value</returns>
        public byte[] GetValueAsByteArray()
        {
            // Copies the primitive's raw bytes from the debuggee; the length follows the value's
            // size.
            return m_value.CastToGenericValue().GetValueAsByteArray();
        }

        /// <summary>
        /// Sets the value of the generic value as a byte array
        /// </summary>
        /// <param name="value">the byte array containg the raw value to update</param>
        public void SetValueAsByteArray(byte[] value)
        {
            // Writes the bytes straight into the debuggee's copy of the value.
            m_value.CastToGenericValue().SetValueAsByteArray(value);
        }

    }

    /// <summary>
    /// A string value that has been converted to be an agile value.  This value
    /// is now an agile value and can be passed across app domains w/o blowing away
    /// the value.
    /// </summary>
    internal class AgileStringValue:AgileObjectValue,ICorStringValue
    {
        /// <summary>
        /// Creates a new Agile string value from a live string value
        /// </summary>
        /// <param name="value">the ICorValue holding the string</param>
        /// <param name="appDomain">the app domain in which the value resides</param>
        internal AgileStringValue(CorValue value, CorAppDomain appDomain)
            : base(value, appDomain)
        {
        }

        /// <summary>
        /// Returns the string value for the .NET string.
        /// 
        /// Note:  This is not agile and must be called from the correct apartment
        /// </summary>
        public string String
        {
            get
            {
                // Reads the text from the raw string value on every access; nothing is cached in
                // the wrapper.
                return m_value.CastToStringValue().String;
            }
        }

        /// <summary>
        /// Gets the length of the string
        /// </summary>
        public Int32 Length
        {
            get
            {
                return m_value.CastToStringValue().Length;
            }
        }

        /// <summary>
        /// Gets the string (like GetString on String).
        /// </summary>
        public void GetString(UInt32 cchString, out UInt32 pcchString, char[] str)
        {
            // Fills the caller's char buffer of cchString characters and reports the count through
            // pcchString, as the raw string value defines.
            m_value.CastToStringValue().GetString(cchString, out pcchString, str);
        }
    }

    /// <summary>
    /// This class exposes a single member to construct
    /// an AgileValue from an ICorValue.  Since this is
    /// an internal class, this is considered an 'Unsafe'
    /// operation and shouldn't be exposed publically as
    /// the caller of this code will need to ensure they
    /// know the real type passed and reinterpret cast the
    /// ICorValue.
    /// </summary>
    internal static class AgileValueFactory
    {
        /// <summary>
        /// Creates an agile value from a given ICorValue
        /// </summary>
        /// <param name="iCorValue">the value that needs to be turned into an Agile Value</param>
        /// <param name="appDomain">the app domain in which the value lives</param>
        /// <returns>returns a new AgileValue created from the ICorValue</returns>
        internal static AgileValueBase CreateAgileValue(ICorValue iCorValue, CorAppDomain appDomain)
        {
            // An already-agile value is unwrapped and wrapped again for appDomain, so rewrapping
            // for a different domain builds a new wrapper with a freshly converted type instead of
            // reusing the old one.
            AgileValueBase cv = iCorValue as AgileValueBase;
            if(cv != null)
            {
                return CreateAgileValue(cv.InternalValue,appDomain);
            }
            CorValue corValue = iCorValue as CorValue;
            if (corValue != null)
            {
                // have to check for reference first -- array's and string's are reference values
                // so these checks must be done before we check for Array, String, Primitive,
                // and Object.
                if (corValue.IsReference)
                {
                    return new AgileReferenceValue(corValue, appDomain);
                }
                else if (corValue.IsArray)
                {
                    return new AgileArrayValue(corValue, appDomain);
                }
                else if (corValue.CastToStringValue() != null)
                {
                    return new AgileStringValue(corValue, appDomain);
                }
                else if (corValue.IsPrimitive)
                {
                    return new AgilePrimitiveValue(corValue, appDomain);
                }
                else if (corValue.IsObject)
                {
                    return new AgileObjectValue(corValue, appDomain);
                }
                else
                {
                    // Values that match none of the kinds above cannot be wrapped and raise an
                    // asserted interpreter exception.
                    throw new AssertedInterpreterExecutionException("Type of value is not support for converting between app domains");
                }
            }
            else
            {
                // Only CorValue and the agile wrappers are accepted; any other ICorValue
                // implementation throws.
                throw new AssertedInterpreterExecutionException("Unexpected ICorValue implementation");
            }
        }
    }

    #endregion

    /// <summary>
    /// The app domain that holds a given object
    /// </summary>
    sealed internal class CorAppDomain : WrapperBase
    {
        /// <summary>
        /// The raw domain interface, returned as-is by ICorDebugAppDomain and used for the id
        /// query.
        /// </summary>
        private ICorDebugAppDomain m_ad;
        private CorProcess m_process;

        /// <summary>
        /// Constructs a new AppDomain wrapper object
        /// </summary>
        /// <param name="appDomain">the appdomain that lives in an icor process</param>
        public CorAppDomain(ICorDebugAppDomain appDomain, CorProcess process)
            : base(appDomain)
        {
            m_process = process;
            m_ad = appDomain;
        }

        /// <summary>
        /// The raw ICorAppDomain interface.  Some calls need the unwrapped app domain
        /// such as calls to compare app domains.
        /// </summary>
        public ICorDebugAppDomain ICorDebugAppDomain
        {
            get
            {
                return _ad();
            }
        }


        /// <summary>
        /// Single accessor for m_ad, used by both the public raw property and Id.
        /// </summary>
        private ICorDebugAppDomain _ad()

        {
            return m_ad;
        }


        public CorProcess Process
        {
            get
            {
                return m_process;
            }
        }

        /// <summary>
        /// The runtime's unsigned domain id, cast to Int32. A result of 0 is what ConvertType and
        /// TryGetFieldValue treat as domain-neutral.
        /// </summary>
        public Int32 Id
        {
            get
            {
                // Starts at 0, so if GetID writes nothing the property reports 0.
                UInt32 id = 0;
                _ad().GetID(out id);
                return (Int32)id;
            }
        }
    }

    /// <summary>
    /// This wrapper class holds a managed icor assembly
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    internal sealed class CorAssembly : WrapperBase
    {
        /// <summary>
        /// Creates a new wrapper for the given ICorAssembly
        /// </summary>
        /// <param name="managedAssembly">the raw ICor assembly to wrapper</param>
        /// <param name="process">the process in which the assembly lives</param>
        public CorAssembly(ICorDebugAssembly managedAssembly, CorProcess process)
            : base(managedAssembly)
        {
            // validate inputs
            if (managedAssembly == null)
            {
                throw new ArgumentNullException("managedAssembly");
            }

            if (process == null)
            {
                throw new ArgumentNullException("process");
            }

            // Store
            m_asm = managedAssembly;
            m_process = process;

        }

        /// <summary>
        /// Gets the appdomain in which the assembly lives
        /// </summary>
        public CorAppDomain AppDomain
        {
            // Each read asks the runtime again and builds a new CorAppDomain. Compare domains by
            // Id or by the raw interface, not by wrapper reference.
            get
            {
                ICorDebugAppDomain ad = null;
                m_asm.GetAppDomain(out ad);
                return new CorAppDomain(ad, this.m_process);
            }
        }


        /// <summary>
        /// This returns all modules in the Assembly
        /// </summary>                                                        
        public IList<CorModule> GetModules()
        {
            // Builds wrappers for every module the runtime enumerates for this assembly. A null
            // enumerator yields an empty array.
            ICorDebugModuleEnum modEnum = null;
            m_asm.EnumerateModules(out modEnum);
            if (modEnum == null)
            {
                return new CorModule[0];
            }

            // The reported count sizes both the raw and the wrapped arrays before the enumerator
            // is read.
            UInt32 count = 0;
            modEnum.GetCount(out count);

            UInt32 actualCount = 0;
            CorModule[] modules = new CorModule[count];
            ICorDebugModule[] corModules = new ICorDebugModule[count];

            // Reset before Next, so the batch read always starts at the first module.
            modEnum.Reset();
            modEnum.Next(count, corModules, out actualCount);

            for (int i = 0; i < count; i++)
            {
                // The process comes from a freshly fetched AppDomain wrapper on every iteration.
                modules[i] = new CorModule(corModules[i], this.AppDomain.Process);
            }

            return modules;
        }


        /// <summary>
        /// The name of the assembly
        /// </summary>
        public string Name
        {
            get
            {
                // Names are read into a fixed 300-character buffer in a single call.
                Char[] name = new char[300];
                UInt32 len = 0;

                m_asm.GetName((UInt32)name.Length, out len, name);
                // The length the runtime returns counts the terminating null character, which is
                // dropped here. For example, len 9 keeps the first 8 characters.
                return new string(name, 0, (int)len - 1);
            }
        }

        /// <summary>
        /// This returns a non wrapped cor assembly.  This can be used to get runtime defined information
        /// about an assembly
        /// </summary>
        public ICorDebugAssembly RawValue
        {
            get
            {
                return m_asm;
            }
        }

        public CorProcess Process
        {
            get
            {
                return m_process;
            }
        }

#region private members

        private ICorDebugAssembly m_asm;
        private CorProcess m_process;

    #endregion
    }

    /// <summary>
    /// This is a wrapper class around a managed ICorChain
    /// </summary>
    sealed internal class CorChain : WrapperBase
    {
        /// <summary>
        /// The process is kept only so the CorThread wrapper can be built with it.
        /// </summary>
        private CorProcess m_process;
        private ICorDebugChain m_chain;

        /// <summary>
        /// Creates a wrapper around the given chain.
        /// </summary>
        /// <param name="chain">the chain to wrap</param>
        /// <param name="process">the process that holds the chain</param>
        internal CorChain(ICorDebugChain chain, CorProcess process)
            : base(chain)
        {
            m_chain = chain;
            m_process = process;
        }

        /// <summary>
        /// The thread that this chain lives on
        /// </summary>
        public CorThread Thread
        {
            get
            {
                // Returns null when the runtime reports no thread for this chain; otherwise a new
                // CorThread wrapper is built on each read.
                ICorDebugThread thread;
                m_chain.GetThread(out thread);
                if( thread != null)
                {
                    return new CorThread(thread, this.m_process);
                }
                else
                {
                    return null;
                }
            }
        }                                                 
    }

    /// <summary>
    /// Wrapper around an ICorCode pointer.  This is how methods are
    /// stored in the debugger.
    /// </summary>
    sealed internal class CorCode: WrapperBase
    {
        private ICorDebugCode m_code;

        /// <summary>
        /// Holds the raw code interface that every member of this class forwards to.
        /// </summary>
        internal CorCode(ICorDebugCode code)
            : base(code)
        {
            m_code = code;
        }

        /// <summary>
        /// Retrieves the virtual address of the code corresponding to this object.
        /// </summary>
        public ulong Address
        {
            get
            {
                ulong address;
                m_code.GetAddress(out address);
                return address;
            }
        }

        /// <summary>
        /// Returns IL offset for given native offset
        /// </summary>
        public Int32 GetILOffset(Int32 nativeOffset)
        {
            // Fetches the full IL-to-native map and lets COR_DEBUG_IL_TO_NATIVE_MAP find the IL
            // offset for the given native offset. The signed offset is reinterpreted as unsigned
            // for the lookup.
            return (Int32)COR_DEBUG_IL_TO_NATIVE_MAP.GetILOffset(GetILToNativeMapping(), (UInt32)nativeOffset);
        }

        /// <summary>
        /// Returns the ILOffsetMapping for the current code block
        /// </summary>
        public COR_DEBUG_IL_TO_NATIVE_MAP[] GetILToNativeMapping()
        {
            // Two-call pattern: the first call passes a zero size and a null buffer to learn the
            // entry count, and the second call fills an array of exactly that size.
            UInt32 count;
            m_code.GetILToNativeMapping(0, out count, null);
            COR_DEBUG_IL_TO_NATIVE_MAP[] map = new COR_DEBUG_IL_TO_NATIVE_MAP[count];
            // count is reused as both the capacity and the output, so after the call it holds the
            // number of entries written.
            m_code.GetILToNativeMapping(count, out count, map);
            return map;
        }


        public byte[] GetCode()
        {
            // Size throws on failure, so a code block whose size cannot be read never reaches
            // GetCode.
            UInt32 endAndReqSize = (UInt32)this.Size;
            byte[] buffer = new byte[endAndReqSize];
            UInt32 pcBuffer;
            // Requests the whole block from offset 0 up to Size in a single call.
            int hr = m_code.GetCode(0, endAndReqSize, endAndReqSize, buffer, out pcBuffer);
            if (hr != 0)
            {
                // Passing -1 as the error-info pointer tells GetExceptionForHR not to use the
                // thread's current error info, so the exception is built from hr alone.
                throw Marshal.GetExceptionForHR(hr, (IntPtr)(-1));
            }

            return buffer;
        }

        public byte[] GetCodeNoThrow()
        {
            // Same read as GetCode, except that one specific failure code returns null instead of
            // throwing.
            UInt32 endAndReqSize = (UInt32)this.Size;
            byte[] buffer = new byte[endAndReqSize];
            UInt32 pcBuffer;
            int hr = m_code.GetCode(0, endAndReqSize, endAndReqSize, buffer, out pcBuffer);
            if (hr != 0)
            {
                // Only this HRESULT is mapped to null; every other failure still throws as in
                // GetCode.
                if (hr == -2146233590)
                {
                    return null;
                }
                throw Marshal.GetExceptionForHR(hr, (IntPtr)(-1));
            }
            return buffer;
        }

        /// <summary>
        /// Returns the size of the MIL or native code block.
        /// </summary>
        public int Size
        {
            get
            {
                // A failing GetSize raises CorDebugFailureException with the HRESULT rather than
                // returning a bogus size.
                UInt32 size;
                try { m_code.GetSize(out size); }
                catch (COMException e) { throw new CorDebugFailureException((HResult)e.ErrorCode); }
                return (int)size;
            }
        }

        public bool IsIL
        {
            get
            {
                // The runtime reports a BOOL as an integer; any non-zero value means the block
                // holds IL and not native code.
                Int32 iIL;
                m_code.IsIL(out iIL);
                return iIL != 0;
            }
        }

        public CorILCode GetCorILCode(CorFunction corfunc)
        {
            // The as-cast on the COM interface returns null when the code object does not offer
            // ICorDebugILCode, and this method then returns null.
            ICorDebugILCode iCode = m_code as ICorDebugILCode;
            if (iCode != null)
            {
                return new CorILCode(corfunc, iCode);
            }
            return null;
        }
    }

}
