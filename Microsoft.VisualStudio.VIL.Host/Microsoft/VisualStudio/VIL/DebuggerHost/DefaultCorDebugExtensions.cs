using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;

using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// Provides access to debugger host extensions.
    /// </summary>
    internal class DefaultCorDebugExtensions : CorDebugExtensions
    {   // Returns null if the state is unknown.
        internal override StaticConstructorState GetStaticConstructorState(CorType corType)
        {
            var type = (Microsoft.VisualStudio.Debugger.Metadata.Type)corType.LmrType;
            MethodBase ctor = Utility.TryGetStaticConstructor(type);
            if (ctor == null)
                // The type has no static constructor.
                return StaticConstructorState.Complete;

            // If the static constructor hasn't even been JITted, it definitely hasn't been run yet.
            CorFunction ctorFunc = CorDebugUtility.GetCorFunctionForMethodX(ctor);
            if (ctorFunc == null)
                return StaticConstructorState.NotRun;

            GlobalContext globalContext = corType.AppDomain.Process.GlobalContext;

            // compilation not complete
            if (!(globalContext.IsClrNativeCompilation() || ctorFunc.NativeCode != null))
                return StaticConstructorState.NotRun;

            CorFrame evalFrame = globalContext.GetLocalContext().GetActiveFrameNoThrow();

            // Look for a static field that no longer holds the default value of its type.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (field.IsLiteral)
                {
                    // Literals are never affected by static constructors.
                    continue;
                }
                CorValue staticFieldValue;
                HResult hr = corType.TryGetStaticFieldValue(field, evalFrame, out staticFieldValue);
                if ((int)hr != 0)
                {
                    if ((int)hr == unchecked((int)0x80131334) ||
                        (int)hr == unchecked((int)0x80131C49))
                    {
                        // The value of this field can't be read; look at the next one.
                        continue;
                    }
                    if ((int)hr == unchecked((int)0x80070057) && evalFrame == null)
                    {
                        // The value of this field can't be read without an active frame; look at the next one.
                        continue;
                    }
                    return StaticConstructorState.NotRun;
                }

                if (!IsDefaultValueForType(staticFieldValue, field.FieldType))
                    return StaticConstructorState.Complete;
            }

            // We haven't determined that we can return true, so return null, which means "Unknown".
            return null;
        }

        // Return true if we are sure. Return false if not sure.
        private bool IsDefaultValueForType(CorValue staticFieldValue, Type type)
        {
            ICorReferenceValue refValue = staticFieldValue.CastToReferenceValue();
            
            if (refValue != null)
                return refValue.IsNull;
            
            if (type.IsValueType)
            {
                ICorGenericValue genericValue = staticFieldValue.CastToGenericValue();
                if (genericValue != null)
                {
                    byte[] byteArray = genericValue.GetValueAsByteArray();
                    foreach (byte b in byteArray)
                        if (b != 0)
                            return false;
                    return true;
                }
                ICorObjectValue objectValue = staticFieldValue.CastToObjectValue();
                foreach (FieldInfo fieldInType in type.GetFields(
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    CorValue fieldValue = (CorValue)CorValueUtility.GetFieldValue(objectValue, fieldInType);
                    if (!IsDefaultValueForType(fieldValue, fieldInType.FieldType))
                        return false;
                }
                return true;
            }

            // all types should fall in one of above categories
            return true;
        }

        internal override CorValue GetObjectForAppDomain(CorAppDomain appDomain)
        {
            ICorDebugValue appDomainObjectValue;
            var hr = appDomain.ICorDebugAppDomain.GetObject(out appDomainObjectValue);
            if (hr == 0 && appDomainObjectValue != null)
            {
                return new CorValue(appDomainObjectValue, appDomain);
            }
            // Try to use Thread.m_Context._appDomain instead. Walk over all threads.
            foreach (CorThread thread in appDomain.Process.GetThreads())
            {
                CorAppDomain threadApp = thread.TryGetAppDomain();
                if (threadApp != null && thread.AppDomain.Id == appDomain.Id)
                {
                    var val = GetCorValueForAppDomainObjectOfThread(thread);
                    if (val != null)
                        return val;
                }
            }

            return null; // GetObjectForAppDomain failed
        }
        internal override int GetAppDomainId(CorObjectValue appDomainObject)
        {
            foreach (CorThread managedThread in appDomainObject.AppDomain.Process.GetThreads())
            {                
                ICorValue appDomainValueOnThread = GetCorValueForAppDomainObjectOfThread(managedThread);

                if (appDomainValueOnThread != null && appDomainValueOnThread.CastToReferenceValue().Value == (long)appDomainObject.Address)
                {
                    return managedThread.AppDomain.Id;
                }
            }

            throw new InterpreterExecutionException("Unable to determine app domain of object value");
        }

        /// <summary>
        /// Technique: See whether the thread has a managed object, and peek into the managed object structures to find the right AppDomain object.
        /// This relies on private implementation details of mscorlib, so it is a bit brittle.
        /// </summary>
        private static CorValue GetCorValueForAppDomainObjectOfThread(CorThread thread)
        {
            CorValue threadVariable = thread.ThreadVariable;
            if (threadVariable == null)
            {
                // The thread has no managed object.
                return null;
            }
            CorAppDomain appDomain = thread.TryGetAppDomain();
            if (appDomain == null)
            {
                // Thread does not have an appdomain yet. Return null to match behavior of GetObject()
                return null;
            }
            
            // This technique relies on mscorlib private classes, and so needs mscorlib in process.
            ITypeUniverse universe = Plumbing.GetAssemblyResolver(appDomain);
            Assembly sys = universe.TryGetSystemAssembly();
            if (sys == null)
            {
                return null;
            }

            Type ThreadType = universe.GetKnownType(KnownType.System_Threading_Thread);

            FieldInfo context = ThreadType.GetField("m_Context", BindingFlags.NonPublic | BindingFlags.Instance);
            if (context == null)
            {
                // Thread.m_Context field not found.
                return null;
            }

            FieldInfo contextAppDomain = context.FieldType.GetField("_appDomain", BindingFlags.NonPublic | BindingFlags.Instance);
            if (contextAppDomain == null)
            {
                // Context._appDomain field not found?!
                throw new InterpreterExecutionException("Cannot find Context._appDomain field");
            }

            ICorReferenceValue threadRef = threadVariable.CastToReferenceValue();
            if (threadRef.IsNull)
            {
                // Thread is dead. Return null to match behavior of GetObject();
                return null;
            }
            ICorReferenceValue contextRef = CorValueUtility.GetFieldValue(threadRef.Dereference().CastToObjectValue(), context).CastToReferenceValue();
            if (contextRef.IsNull)
            {
                // No managed object yet. Return null to match behavior of GetObject();
                return null;
            }

            return (CorValue)CorValueUtility.GetFieldValue(contextRef.Dereference().CastToObjectValue(), contextAppDomain);
        }
    }
}
