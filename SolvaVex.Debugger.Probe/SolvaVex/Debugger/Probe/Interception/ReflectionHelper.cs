/*
 * Reads, writes and invokes members of an object by name through reflection. Each public extension
 * looks up its member on the object's runtime type through a private helper, then applies that
 * member to the same object.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SolvaVex.Debugger.Probe.Interception
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Combines instance, static, public and non-public binding, so lookups are not limited to
        /// public instance members.
        /// </summary>
        public const BindingFlags Everything = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
        public static void SetField(this object o, string name, object value)
        {
            GetFieldAssert(o, name).SetValue(o, value);
        }
        
        public static object GetField(this object o, string name)
        {
            return GetFieldAssert(o, name).GetValue(o);
        }

        public static object GetProperty(this object o, string name)
        {
            return GetPropertyAssert(o, name).GetValue(o);
        }

        public static object InvokeMethod(this object o, string name, object[] args)
        {
            return GetMethodAssert(o, name, args).Invoke(o, args);
        }

        private static FieldInfo GetFieldAssert(object o, string name)
        {
            return o.GetType().GetField(name, Everything);
        }
        private static PropertyInfo GetPropertyAssert(object o, string name)
        {
            return o.GetType().GetProperty(name, Everything);
        }

        private static MethodInfo GetMethodAssert(object o, string name, object[] args)
        {
            // The overload is chosen by the runtime type of each argument: for args { 5, "x" } the
            // signature searched is (Int32, String). A null args array searches for a
            // parameterless method.
            var argsTypes = args == null ? new Type[0] : args.Select(arg => arg.GetType()).ToArray();
            return o.GetType().GetMethod(name, Everything, null, CallingConventions.Any, argsTypes, new ParameterModifier[] { });
        }
    }
}
