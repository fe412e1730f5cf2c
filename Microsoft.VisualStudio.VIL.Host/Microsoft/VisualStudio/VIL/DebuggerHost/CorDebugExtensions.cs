using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    class CorDebugExtensions
    {
        /// <summary>
        /// Called immediately before continuing the debuggee for any reason, to enable subclasses to invalidate internal state.
        /// </summary>
        internal virtual void OnContinueDebuggee()
        {
        }

        /// <summary>
        /// Get the System.Object representing this AppDomain.
        /// </summary>
        /// <param name="appDomain">Unmanaged CorAppDomain</param>
        /// <returns>the System.Object representing the AppDomain</returns>
        internal virtual CorValue GetObjectForAppDomain(CorAppDomain appDomain)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get the id of the AppDomain represented by the given System.AppDomain instance.
        /// </summary>
        /// <param name="appDomainObject">object of type System.AppDomain</param>
        /// <returns>the id (from System.AppDomain._id)</returns>
        internal virtual int GetAppDomainId(CorObjectValue appDomainObject)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the type represented by the given "typeobj" value. Works for both System.Type instances,
        /// and also System.RuntimeType instances.
        /// </summary>
        /// <param name="typeObject">the System.Type instance</param>
        /// <returns>the type in managed code represented by the "type object" value</returns>
        internal virtual CorType GetTypeForTypeObject(CorObjectValue typeObject)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Lets get the MethodBase instance that this MethodInfo instance is representing, if easily possible
        /// </summary>
        /// <param name="methodObject">a System.Reflection.RuntimeMethodInfo</param>
        internal virtual MethodBase GetMethodForMethodObject(CorObjectValue methodObject)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Lets get the FieldInfo instance that this field object instance is representing, if easily possible
        /// </summary>
        /// <param name="fieldObject">a System.Reflection field object</param>
        internal virtual FieldInfo GetFieldForFieldObject(CorObjectValue fieldObject)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Lets get the CorModule for a System.Reflection.RuntimeModule instance
        /// </summary>
        internal virtual CorModule GetModuleForModuleObject(CorObjectValue moduleObject)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Lets get the CorAssembly for the System.Reflection.RuntimeAssembly instance
        /// </summary>
        internal virtual CorAssembly GetAssemblyForAssemblyObject(CorObjectValue assemblyObject)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Decompose a multicast delegate into its underlying delegates.
        /// </summary>
        /// <param name="delegateObject">a delegate (maybe multicast)</param>
        /// <returns>the list of method targets for the delegate</returns>
        internal virtual DelegateTarget[] GetInvocationListOfDelegate(CorObjectValue delegateObject)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the state of initialization of static constructors of a type.
        /// </summary>
        /// <param name="type">a managed type</param>
        /// <returns>the state of initialization of the static constructor of the type</returns>
        internal virtual Ilrun.StaticConstructorState GetStaticConstructorState(CorType type)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the "real" value of a transparent proxy (which is the responsibility we defined)
        /// </summary>
        /// <param name="proxyValue">the transparent proxy value</param>
        /// <returns>the "real" value of the proxy object</returns>
        internal virtual CorValue DecodeTransparentProxy(CorObjectValue proxyValue)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the number of bytes of storage that must be allocated for a new value of the given type.
        /// </summary>
        /// <param name="type">a type</param>
        /// <returns>the number of bytes of storage that must be allocated for a new value of the given type</returns>
        internal virtual Int32 GetSizeOfType(CorType type)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the byte offset of the given field within an object of the given type
        /// </summary>
        /// <param name="type">the type of object for which we are interested in the field offset</param>
        /// <param name="field">the field for which we want to get an offset</param>
        /// <returns>the byte offset of the field within an instance</returns>
        internal virtual Int32 GetFieldOffset(CorType type, FieldInfo field)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets an exception handling table (the IL exception table) for a given method.
        /// </summary>
        /// <param name="function">a Function (CorFunction) for a method</param>
        /// <returns>an exception handling table, list of exception handling clauses</returns>
        internal virtual IList<ExceptionHandlingClause> GetExceptionHandlingClausesOfFunction(CorFunction function)
        {
            throw new NotImplementedException();
        }
    }
}
