using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// The HRESULTs the hosts test for (COM and ICorDebug codes).
    /// </summary>
    internal enum HResult
    {
        S_OK = 0,
        OK = S_OK,
        S_FALSE = 1,
        E_NOTIMPL = unchecked((int)0x80004001),
        E_FAIL = unchecked((int)0x80004005),
        CORDBG_E_PROCESS_TERMINATED = unchecked((int)0x80131301),
        CORDBG_E_CLASS_NOT_LOADED = unchecked((int)0x80131303),
        CORDBG_E_STATIC_VAR_NOT_AVAILABLE = unchecked((int)0x8013131A),
        CORDBG_E_ABORT_OF_SYNC_FUNC_EVAL = unchecked((int)0x80131C22),
        CORDBG_E_SESSION_TERMINATED = unchecked((int)0x80131C1B),
        E_PROACTIVE_CPU_TIME_LIMIT_EXCEEDED = unchecked((int)0x80131C28),
    }

    /// <summary>
    /// A method the host answers itself instead of the interpreter.
    /// </summary>
    internal delegate Slot MethodHook(VirtualMachine vm, MethodBase method, CallArgs args);

    /// <summary>
    /// Names a method (assembly, type, method name) and the hook that replaces it.
    /// </summary>
    internal class MethodHookDescriptor
    {
        public MethodHookDescriptor(string assemblyName, string typeName, string methodName, MethodHook hook)
        {
            AssemblyName = assemblyName;
            TypeName = typeName;
            MethodName = methodName;
            Hook = hook;
        }

        public string AssemblyName { get; private set; }

        public string TypeName { get; private set; }

        public string MethodName { get; private set; }

        public MethodHook Hook { get; private set; }
    }

    /// <summary>
    /// What a host over a natively compiled (.NET Native) program supplies to the interpreter.
    /// </summary>
    internal interface IClrNcHostService
    {
        IEnumerable<MethodHookDescriptor> GetHostMethodHooks(ITypeUniverse typeUniverse);

        IObjectLayout GetObjectLayout(Type type);

        Slot GetSlotForRuntimeMethodHandle(IHost host, MethodBase method);

        MethodBase TryResolveFunctionPointerDestination(Slot functionPointerSlot);
    }

    /// <summary>
    /// The cultures an evaluation sees (read once, so that the evaluation's thread keeps its own).
    /// </summary>
    internal class CultureCache
    {
        public CultureCache()
            : this(CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture)
        {
        }

        public CultureCache(CultureInfo culture, CultureInfo uiCulture)
        {
            CurrentCulture = culture;
            CurrentUICulture = uiCulture;
        }

        public CultureInfo CurrentCulture { get; private set; }

        public CultureInfo CurrentUICulture { get; private set; }
    }

    /// <summary>
    /// The method cannot be interpreted: it is implemented natively (or in the runtime).
    /// </summary>
    [Serializable]
    internal class NativeMethodException : InterpreterExecutionException
    {
        internal NativeMethodException(MethodBase method, bool fInternalCall)
            : base(string.Format(CultureInfo.InvariantCulture, "Native method {0}.{1} cannot be interpreted",
                method == null || method.DeclaringType == null ? string.Empty : method.DeclaringType.FullName,
                method == null ? string.Empty : method.Name))
        {
            Method = method;
            IsInternalCall = fInternalCall;
        }

        public MethodBase Method { get; private set; }

        public bool IsInternalCall { get; private set; }
    }

    /// <summary>
    /// An integer whose value is not known: it may be copied and stored, but reading its value
    /// throws the exception it was made with.
    /// </summary>
    internal class OpaqueIntegerSlot : DefaultSlot
    {
        private readonly Type m_type;
        private readonly Exception m_exception;

        internal OpaqueIntegerSlot(Type type, Exception exception, IHost host)
            : base(host)
        {
            m_type = type;
            m_exception = exception;
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        internal override Integer GetAsIntegerValue()
        {
            throw m_exception;
        }

        public override Slot ConvertToInteger(CorElementType integerType)
        {
            throw m_exception;
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            throw m_exception;
        }

        public override Slot MakeValueTypeCopy()
        {
            return this;
        }

        public override string ToString()
        {
            return "Opaque " + m_type;
        }
    }

    /// <summary>
    /// Stands for the address of a value that has none (a value-type "this" held only as a value):
    /// loads answer the value, stores replace it.
    /// </summary>
    internal class PlaceholderSlot : BaseAddressSlot
    {
        private readonly Type m_type;
        private readonly bool m_fReadOnly;
        private Slot m_value;

        internal PlaceholderSlot(Type type, Slot value, bool fReadOnly)
            : base(value.Host)
        {
            m_type = type;
            m_value = value;
            m_fReadOnly = fReadOnly;
        }

        public override Type GetTypeX()
        {
            return m_type.MakeByRefType();
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new[] { m_value }; }
        }

        public override Slot LoadIndirect()
        {
            return m_value;
        }

        public override void StoreIndirect(Slot value)
        {
            if (m_fReadOnly)
            {
                throw new InterpreterExecutionException("Cannot store through a read-only placeholder of " + m_type);
            }
            m_value = value;
        }
    }
}

namespace Ilrun
{
    /// <summary>
    /// A pointer held as a raw address (of the debuggee, or unmanaged memory): it can be compared,
    /// moved and converted, but not dereferenced by the interpreter itself.
    /// </summary>
    internal class PointerSlot : DefaultSlot
    {
        private readonly Type m_type;
        private readonly ulong m_address;

        internal PointerSlot(Type pointerType, ulong address, IHost host)
            : base(host)
        {
            m_type = pointerType;
            m_address = address;
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override long GetAsPointerWorker()
        {
            return unchecked((long)m_address);
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            byte[] bytes = IntPtr.Size == 8 ? BitConverter.GetBytes(m_address) : BitConverter.GetBytes(unchecked((uint)m_address));
            Array.Copy(bytes, slotOffset, buffer, bufferOffset, length);
        }

        public override bool IsNull()
        {
            return m_address == 0;
        }

        public override Slot PointerAdd(int offset)
        {
            return new PointerSlot(m_type, unchecked(m_address + (ulong)offset), Host);
        }

        public override Slot ConvertToPointer(Type pointerType)
        {
            return pointerType.Equals(m_type) ? this : new PointerSlot(pointerType, m_address, Host);
        }

        public override Slot ConvertToInteger(CorElementType integerType)
        {
            return new UntypedAddressSlot(this, integerType);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} 0x{1:X}", m_type, m_address);
        }
    }

    /// <summary>
    /// Pools the string builders used to read names out of metadata.
    /// </summary>
    internal static class StringBuilderPool
    {
        [ThreadStatic]
        private static System.Text.StringBuilder t_cached;

        internal static System.Text.StringBuilder Get(int capacity)
        {
            System.Text.StringBuilder sb = t_cached;
            if (sb != null && sb.Capacity >= capacity)
            {
                t_cached = null;
                sb.Clear();
                return sb;
            }
            return new System.Text.StringBuilder(capacity);
        }

        internal static void Release(ref System.Text.StringBuilder sb)
        {
            if (sb != null)
            {
                t_cached = sb;
                sb = null;
            }
        }
    }

    /// <summary>
    /// Messages of the metadata readers the hosts build.
    /// </summary>
    internal static class Resources
    {
        internal static string InvalidFileFormat
        {
            get { return "The file is not a valid managed image."; }
        }

        internal static string UnsupportedImageType
        {
            get { return "The image type is not supported."; }
        }
    }

    /// <summary>
    /// The stack trace of an exception of the debuggee cannot be read.
    /// </summary>
    [Serializable]
    internal class ExceptionStackTraceNotSupportedException : InterpreterExecutionException
    {
        internal ExceptionStackTraceNotSupportedException()
            : base("The exception's stack trace is not available")
        {
        }
    }

    /// <summary>
    /// The evaluation needs a thread of the debuggee and none is available.
    /// </summary>
    [Serializable]
    internal class ThreadNotAvailableException : InterpreterExecutionException
    {
        internal ThreadNotAvailableException(MethodBase method)
            : base("No thread is available to evaluate " + (method == null ? string.Empty : method.Name))
        {
            Method = method;
        }

        public MethodBase Method { get; private set; }
    }

    /// <summary>
    /// A field behind a transparent proxy belongs to the real (remote) object, which cannot be decoded.
    /// </summary>
    [Serializable]
    internal class UnableToDecodeTransparentProxyException : InterpreterExecutionException
    {
        internal UnableToDecodeTransparentProxyException()
            : base("Cannot read the fields of the object behind a transparent proxy")
        {
        }
    }
}

namespace Ilrun
{
    /// <summary>
    /// A value the debugger made up (an alias or a variable of the expression), with nothing of the
    /// debuggee behind it: it cannot be handed to a real function evaluation.
    /// </summary>
    internal abstract class SyntheticSlot : DefaultSlot
    {
        protected SyntheticSlot(IHost host)
            : base(host)
        {
        }
    }
}

namespace Ilrun
{
    /// <summary>
    /// A method of a reflection object that the interpreter cannot run on the host's reflection.
    /// </summary>
    [Serializable]
    internal class ReflectionInvokerException : InterpreterExecutionException
    {
        internal ReflectionInvokerException(MethodBase method)
            : base("Reflection method not supported: " + method.Name)
        {
            Method = method;
        }

        public MethodBase Method { get; private set; }
    }
}
