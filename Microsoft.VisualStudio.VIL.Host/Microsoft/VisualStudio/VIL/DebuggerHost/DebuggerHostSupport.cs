/*
 * Small pieces the debugger host shares: what a slot over a debuggee value exposes, the contract
 * of objects told when the debuggee runs again, the host's options, the function-evaluation
 * failure, the element types of the built-in types by name, and helpers over ICorValue.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Adds;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// A slot that stands for a value in the debuggee.
    /// </summary>
    internal interface ICorValueSlot
    {
        ICorValue CorValue { get; }
    }

    /// <summary>
    /// Told when the debuggee continues (GlobalContext.NotifyOnNextContinue / NotifyOnAllContinues),
    /// after which the values it holds are stale.
    /// </summary>
    internal interface ITargetContinueNotifyClient
    {
        void OnDebugTargetContinue();
    }

    /// <summary>
    /// How the debugger host behaves; a debug engine overrides what differs for it.
    /// </summary>
    internal class Options
    {
        /// <summary>
        /// Whether a field that ICorDebug cannot read fails as a FieldAccessException rather than
        /// as the ICorDebug failure itself.
        /// </summary>
        internal virtual bool ThrowFieldAccessExceptionOnICorDebugFailures
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Where to look for an assembly the debuggee loads from a place fusion does not probe.
    /// </summary>
    public class SpecialCasedAssemblyLoadInfo
    {
        private readonly string m_assemblyName;
        private readonly string m_directory;

        public SpecialCasedAssemblyLoadInfo(string assemblyName, string directory)
        {
            m_assemblyName = assemblyName;
            m_directory = directory;
        }

        /// <summary>
        /// The directory to look in for the named assembly, or null when this entry is not for it.
        /// </summary>
        public string FindSuggestedDirectory(AssemblyName name)
        {
            return string.Equals(name.Name, m_assemblyName, StringComparison.OrdinalIgnoreCase) ? m_directory : null;
        }
    }

    /// <summary>
    /// A real function evaluation in the debuggee did not complete; HResult says why (aborted,
    /// timed out, blocked by a security-critical frame...).
    /// </summary>
    [Serializable]
    internal class FuncEvalException : InterpreterExecutionException
    {
        internal FuncEvalException(int hr)
            : base("Function evaluation failed: 0x" + hr.ToString("X8"))
        {
            HResult = hr;
        }
    }

    /// <summary>
    /// Extensions that know the runtime's private layout; the debug engine's own derive from here.
    /// </summary>
    internal class PrivateCorDebugExtensions : DefaultCorDebugExtensions
    {
    }

    /// <summary>
    /// The built-in types, which have an element type of their own, by full name.
    /// </summary>
    internal static class CorTypeMap
    {
        private static readonly Dictionary<string, CorElementType> s_byName = new Dictionary<string, CorElementType>
        {
            { "System.Void", CorElementType.VOID },
            { "System.Boolean", CorElementType.BOOLEAN },
            { "System.Char", CorElementType.CHAR },
            { "System.SByte", CorElementType.I1 },
            { "System.Byte", CorElementType.U1 },
            { "System.Int16", CorElementType.I2 },
            { "System.UInt16", CorElementType.U2 },
            { "System.Int32", CorElementType.I4 },
            { "System.UInt32", CorElementType.U4 },
            { "System.Int64", CorElementType.I8 },
            { "System.UInt64", CorElementType.U8 },
            { "System.Single", CorElementType.R4 },
            { "System.Double", CorElementType.R8 },
            { "System.String", CorElementType.STRING },
            { "System.IntPtr", CorElementType.I },
            { "System.UIntPtr", CorElementType.U },
            { "System.Object", CorElementType.OBJECT },
            { "System.TypedReference", CorElementType.TYPEDBYREF },
            { "System.Type", CorElementType.Type },
        };

        internal static bool TryGetByName(string fullName, out CorElementType elementType)
        {
            return s_byName.TryGetValue(fullName ?? string.Empty, out elementType);
        }
    }

    internal static class ICorValueUtility
    {
        internal static bool IsBox(ICorValue value)
        {
            return value.CastToBoxValue() != null;
        }

        internal static bool IsReference(ICorValue value)
        {
            return value.CastToReferenceValue() != null;
        }

        internal static long SignedAddress(ICorValue value)
        {
            return unchecked((long)value.Address);
        }
    }

    internal static class CorValueUtility
    {
        /// <summary>
        /// The field's value; a field ICorDebug cannot read throws CorDebugFailureException.
        /// </summary>
        internal static ICorValue GetFieldValue(ICorObjectValue value, FieldInfo field)
        {
            ICorValue result;
            HResult hr = value.TryGetFieldValue(field, out result);
            if (HRUtility.Failed(hr))
            {
                throw new CorDebugFailureException(hr);
            }
            return result;
        }

        internal static Exception GetFieldAccessException(LocalContext context, HResult hr)
        {
            if (context.Resolver.GlobalContext.Options.ThrowFieldAccessExceptionOnICorDebugFailures)
            {
                return new FieldAccessException("The field cannot be read from the debuggee: 0x" + ((int)hr).ToString("X8"));
            }
            return new CorDebugFailureException(hr);
        }

        internal static void GetBaseIndicies(ICorArrayValue array, uint cdim, uint[] indices)
        {
            int[] baseIndices = array.GetBaseIndicies();
            for (int i = 0; i < cdim; i++)
            {
                indices[i] = (uint)baseIndices[i];
            }
        }

        /// <summary>
        /// Whether the value lives in a debuggee running version 4 (or later) of the runtime.
        /// </summary>
        internal static bool IsClrV4(ICorValue value)
        {
            return Plumbing.GetAssemblyResolver(value).GetSystemAssembly().GetName().Version.Major >= 4;
        }
    }
}
