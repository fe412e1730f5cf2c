#if !NET35
using System;
using System.Dynamic;
using System.Reflection;

namespace DebuggerShim
{
    /// <summary>
    /// What the debugger's expressions use to reach the members of a type they can't name or whose members
    /// the C# binder would refuse (anonymous types, non-public members): "(DebuggerShim.DynamicUtil.AsDynamic(x).Name)",
    /// with ".RealObject" giving the object back. Needs .NET 4's dynamic, so DebuggerShim.CLR4 holds it only.
    /// </summary>
    public static class DynamicUtil
    {
        public static dynamic AsDynamic(object obj)
        {
            return obj == null ? null : new DynamicView(obj);
        }

        public class DynamicView : DynamicObject
        {
            private const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

            public DynamicView(object realObject)
            {
                RealObject = realObject;
            }

            public object RealObject { get; }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                for (var type = RealObject.GetType(); type != null; type = type.BaseType)
                {
                    var property = type.GetProperty(binder.Name, AnyMember);
                    if (property != null)
                    {
                        result = AsDynamic(property.GetValue(RealObject, null));
                        return true;
                    }

                    var field = type.GetField(binder.Name, AnyMember);
                    if (field != null)
                    {
                        result = AsDynamic(field.GetValue(RealObject));
                        return true;
                    }
                }

                result = null;
                return false;
            }

            public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
            {
                var array = RealObject as Array;
                result = AsDynamic(array != null
                    ? array.GetValue(Array.ConvertAll(indexes, Convert.ToInt64))
                    : RealObject.GetType().InvokeMember(string.Empty, BindingFlags.GetProperty, null, RealObject, indexes));
                return true;
            }

            public override string ToString()
            {
                return RealObject.ToString();
            }
        }
    }
}
#endif
