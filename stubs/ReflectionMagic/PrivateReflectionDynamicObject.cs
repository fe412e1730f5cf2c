// Stand-in for ReflectionMagic, which NuGet does not serve.
// Holds what the project calls: object.AsDynamic(), a dynamic view that reaches private fields,
// properties and methods of the object and its base types; RealObject gives the object back.
using System;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace ReflectionMagic
{
    public static class PrivateReflectionUsingDynamicExtensions
    {
        public static dynamic AsDynamic(this object o)
        {
            return PrivateReflectionDynamicObject.WrapObjectIfNeeded(o);
        }
    }

    public class PrivateReflectionDynamicObject : DynamicObject
    {
        private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public object RealObject { get; }

        private PrivateReflectionDynamicObject(object realObject)
        {
            RealObject = realObject;
        }

        internal static object WrapObjectIfNeeded(object o)
        {
            // Plain values and the results of a cast need no private access.
            if (o == null || o is string || o.GetType().IsPrimitive || o.GetType().IsEnum || o is PrivateReflectionDynamicObject)
            {
                return o;
            }
            return new PrivateReflectionDynamicObject(o);
        }

        private static object Unwrap(object o)
        {
            return (o as PrivateReflectionDynamicObject)?.RealObject ?? o;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            for (var type = RealObject.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(binder.Name, InstanceFlags | BindingFlags.DeclaredOnly);
                // Indexed properties are passed over here, and the class overrides neither
                // TryGetIndex nor TrySetIndex, so indexing the dynamic view (view[i]) makes the C#
                // binder throw a RuntimeBinderException in this stub, whereas ReflectionMagic
                // reaches indexers.
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    result = WrapObjectIfNeeded(property.GetValue(RealObject));
                    return true;
                }
                var field = type.GetField(binder.Name, InstanceFlags | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    result = WrapObjectIfNeeded(field.GetValue(RealObject));
                    return true;
                }
            }
            throw new MissingMemberException(RealObject.GetType().FullName, binder.Name);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            value = Unwrap(value);
            for (var type = RealObject.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(binder.Name, InstanceFlags | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(RealObject, value);
                    return true;
                }
                var field = type.GetField(binder.Name, InstanceFlags | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(RealObject, value);
                    return true;
                }
            }
            throw new MissingMemberException(RealObject.GetType().FullName, binder.Name);
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var realArgs = args.Select(Unwrap).ToArray();
            for (var type = RealObject.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(InstanceFlags | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == binder.Name && Accepts(m.GetParameters(), realArgs));
                if (method != null)
                {
                    result = WrapObjectIfNeeded(method.Invoke(RealObject, realArgs));
                    return true;
                }
            }
            throw new MissingMethodException(RealObject.GetType().FullName, binder.Name);
        }

        private static bool Accepts(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length)
            {
                return false;
            }
            for (var i = 0; i < args.Length; i++)
            {
                var parameterType = parameters[i].ParameterType;
                if (parameterType.IsByRef)
                {
                    parameterType = parameterType.GetElementType();
                }
                if (args[i] == null
                        ? parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null
                        : !parameterType.IsInstanceOfType(args[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            if (binder.Type.IsInstanceOfType(RealObject))
            {
                result = RealObject;
                return true;
            }
            result = null;
            return false;
        }

        public override string ToString()
        {
            return RealObject.ToString();
        }
    }
}
