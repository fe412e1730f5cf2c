using System;
using System.Linq;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// Thrown when the target reflection object identifies itself as being a System.Type but is in
    /// fact something else.
    /// </summary>
    [global::System.Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    class TargetReflectionObjectException : InterpreterExecutionException
    {
        private Type m_type;    // The type which could not be hydrated from the target.  This should be the deepest level possible. 

        public TargetReflectionObjectException(Type type)
        {
            m_type = GetPublicType(type);
        }

        static private Type GetPublicType(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                CorElementType cet;
                if (CorTypeMap.TryGetByName(t.FullName, out cet))
                {
                    if (cet == CorElementType.Type)
                        return t;
                }
                else
                {
                    KnownType kt;
                    if (KnownTypeMap.TryGetByName(t.FullName, out kt))
                    {
                        switch (kt)
                        {
                            case (KnownType)16:
                            case (KnownType)85:
                            case (KnownType)99:
                            case (KnownType)108:
                            case (KnownType)110:
                            case (KnownType)116:
                                return t;
                        }
                    }
                }
            }

            return type;
        }

        public TargetReflectionObjectException()
            : base("Unable to decode target reflection object")
        {

        }

        public TargetReflectionObjectException(string message)
            : base(message)
        {

        }

        public TargetReflectionObjectException(string message, Exception innerException)
            : base(message, innerException)
        { }

        internal Type Type { get { return m_type; } set { m_type = value; } }

        protected TargetReflectionObjectException
                (System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// Thrown when an attempt is made to access the hash code of a debugee object indirectly via [Default]Object.GetHashCode() when that
    /// function has been overridden.
    /// </summary>
    [global::System.Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
    class DefaultHashCodeOfTargetObjectNotSupportedException : NativeMethodException
    {
        internal DefaultHashCodeOfTargetObjectNotSupportedException(ITypeUniverse u)
            : base(GetMethod(u), false)
        {
        }

        static MethodBase GetMethod(ITypeUniverse u)
        {
            Type objType = u.GetBuiltInType(CorElementType.Object);
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

            if (u.GetSystemAssembly().GetName().Version.Major >= 4)
            {
                return u.GetKnownType(KnownType.System_Runtime_CompilerServices_RuntimeHelpers).GetMethod("GetHashCode", flags, null, new Type[] { objType }, null);
            }
            return objType.GetMethod("InternalGetHashCode",
                flags, null, new Type[] { objType }, null);
        }
    }

    /// <summary>
    /// Signifies that a particular FieldInfo was claimed to be a static field but, in fact, could not be resolved to an address.
    /// </summary>
    [global::System.Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    class StaticFieldNotAvailableException : InterpreterExecutionException
    {
        private FieldInfo m_field;

        public StaticFieldNotAvailableException(FieldInfo field, HResult hr)
            : base("Static field not available for field " + field + ": " + hr)
        {
            m_field = field;
            base.HResult = (int)hr;
        }

        internal FieldInfo Field { get { return m_field; } }

        internal new HResult HResult { get { return (HResult)base.HResult; } }

        protected StaticFieldNotAvailableException
                (System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }

    [global::System.Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    class CorDebugFailureException : InterpreterExecutionException
    {
        public CorDebugFailureException(HResult hr)
        {
            base.HResult = (int)hr;
        }

        public CorDebugFailureException(string msg, HResult hr)
            : base(msg)
        {
            base.HResult = (int)hr;
        }

        protected CorDebugFailureException
            (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        public new HResult HResult
        {
            get
            {
                return (HResult)base.HResult;
            }
        }
    }

    [global::System.Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    class InvalidDereferenceException : CorDebugFailureException
    {
        public InvalidDereferenceException(HResult hr)
            : base(hr)
        { }

        protected InvalidDereferenceException
            (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// RealFuncEvalException corresponds to an abstraction over a .NET standard exception
    /// object in the target.  (This is in contrast to InterpreterExecutionException and its derived classes
    /// which are failures that would have occurred natively (e.g. access violation in target) or are caused
    /// by VIL itself.)
    /// </summary>
    class RealFuncEvalException : InterpreterExecutionException
    {
        private CorHandleValue m_exceptionObject;

        internal RealFuncEvalException(CorValue exceptionObject)
        {
            m_exceptionObject = (CorHandleValue)(exceptionObject.CastToHandleValue());
        }

        internal CorHandleValue ExceptionObject
        {
            get { return m_exceptionObject; }
        }

        /// <summary>
        /// ComputeMessage and ComputeStackTrace evaluate the Message and StackTrace properties
        /// of the exception object in the target.
        /// </summary>
        internal string ComputeMessage()
        {
            Slot exceptionObjectSlot = m_exceptionObject.GlobalContext.GetSlotForCorValue(m_exceptionObject);
            
            MethodInfo getMessage = Plumbing.GetAssemblyResolver(m_exceptionObject.AppDomain).GetKnownType(KnownType.System_Exception).GetMethod("get_Message",
                BindingFlags.Public | BindingFlags.Instance);

            IVirtualDispatchResolver vdResolver = Plumbing.GetGlobalContext((ICorValue)m_exceptionObject).VirtualDispatchResolver;
            getMessage=vdResolver.ResolveVirtual(exceptionObjectSlot,getMessage);

            return SlotDecoder.GetAsString(
                m_exceptionObject.GlobalContext.GetLocalContext().VM.ExecuteMethod(
                getMessage,
                new CallArgs(exceptionObjectSlot)));
        }

        internal string ComputeStackTrace()
        {
            Slot exceptionObjectSlot = m_exceptionObject.GlobalContext.GetSlotForCorValue(m_exceptionObject);
            
            MethodInfo getStackTrace = Plumbing.GetAssemblyResolver(m_exceptionObject.AppDomain).GetKnownType(KnownType.System_Exception).GetMethod("get_StackTrace",
                BindingFlags.Public | BindingFlags.Instance);

            IVirtualDispatchResolver vdResolver = Plumbing.GetGlobalContext((ICorValue)m_exceptionObject).VirtualDispatchResolver;
            getStackTrace=vdResolver.ResolveVirtual(exceptionObjectSlot, getStackTrace);

            return SlotDecoder.GetAsString(
                m_exceptionObject.GlobalContext.GetLocalContext().VM.ExecuteMethod(
                getStackTrace,
                new CallArgs(exceptionObjectSlot)));
        }
    }

    /// <summary>
    /// Thrown when the values of temporary variables cannot be read from a stack frame
    /// of an asynchronous method.
    /// </summary>
    [global::System.Serializable]
    class AsyncFrameVariableNotAvailableException : InterpreterExecutionException
    {
        public AsyncFrameVariableNotAvailableException()
        {
        }
    }
    /// <summary>
    /// Thrown when can neither find metadata stream on disk nor find raw metadata in host process.
    /// </summary>
    [global::System.Serializable]
    class BinaryResolutionFailureException : InterpreterExecutionException
    {
        public BinaryResolutionFailureException(string message)
            : base(message)
        {
        }
    }
    /// <summary>
    ///  Thrown when the module is loaded into the process,
    /// but not the current appdomain
    /// </summary>
    [global::System.Serializable]
    class ModuleNotInAppDomainException : InterpreterExecutionException  
    {
        public ModuleNotInAppDomainException()
        {
        }
    }
}
