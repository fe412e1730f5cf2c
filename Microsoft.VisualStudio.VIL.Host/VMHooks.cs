using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Adds;
using System.Text;

namespace Ilrun
{
	// attribute that users add to a function to indicate it
	// implements an ildasm function

	// when this function is encountered in ildasm, rather than execute the
	// real method we call the method tagged with this attribute
	[AttributeUsage(AttributeTargets.Method)]
	[DebuggerDisplay("{DebuggerDisplay()}")]
	sealed internal class MethodHookAttribute : Attribute
	{
	}

	internal class HookKey
	{
		internal HookKey(String className, String methodName)
		{
			this.ClassName = className;
			this.MethodName = methodName;
		}

		internal HookKey()
		{
		}
		
		internal HookKey(MethodBase method)
		{
			this.MethodName = method.Name;
			var declaringType = method.DeclaringType;

			if (declaringType.IsGenericType)
			{
				this.ClassName = declaringType.GetGenericTypeDefinition().FullName;
			}
			else
			{
				this.ClassName = method.DeclaringType.FullName;
			}
		}

		// constructor for overloads is a two step process
		// so we don't have to do reflection on the slot implementation mixin
		// assemblies ourselves
		internal HookKey(MethodBase method, bool fSpecifyOverload):this(method)
		{
			if (fSpecifyOverload)
			{
				var pInfos = method.GetParameters();
				this.ParameterTypesForOverloadsToHook = new String[pInfos.Length];
				for (int i = 0; i < pInfos.Length; i++)
				{
					this.ParameterTypesForOverloadsToHook[i] = pInfos[i].ParameterType.FullName;
				}
			}
		}

		private String DebuggerDisplay()
		{
			return String.Format("{0}.{1}{2}", ClassName, MethodName, GetOverloadString());
		}

		private String GetOverloadString()
		{
			if (this.ParameterTypesForOverloadsToHook == null)
				return "";
			var sb = new StringBuilder();
			sb.Append("(");
			bool fIsFirst = true;
			foreach (var paramName in ParameterTypesForOverloadsToHook)
			{
				if (fIsFirst)
					fIsFirst = false;
				else
					sb.Append(",");
				sb.Append(paramName);
			}
			sb.Append(")");
			return sb.ToString();
		}

		internal String ClassName { get; set; }
		internal String MethodName { get; set; }
		internal String[] ParameterTypesForOverloadsToHook { get; set; }

		public override bool Equals(object obj)
		{
			var key = obj as HookKey;
			if (key == null)
				return false;
			return this.MethodName.Equals(key.MethodName)
				&& this.ClassName.Equals(key.ClassName)
				&& AreArraysEqual<String>(this.ParameterTypesForOverloadsToHook, key.ParameterTypesForOverloadsToHook);
		}

		public override int GetHashCode()
		{
			return MethodName.GetHashCode();
		}

		static bool AreArraysEqual<T>(T[] a1, T[] a2)
			where T:class
		{
			if ((a1 == null) != (a2 == null))
				return false;
			if (a1 == a2)
				return true;
			if (a1.Length != a2.Length)
				return false;
			for (int i = 0; i < a1.Length; i++)
			{
				var elt1 = a1[i];
				var elt2 = a2[i];
				if ((elt1 == null) != (elt2 == null))
					return false;
				if ((elt1 != null) || (elt2 != null))
				{
					if (!elt1.Equals(elt2))
						return false;
				}
			}
			return true;
		}
	}

	internal static class HookManager
	{
		/// <summary>
		/// Given a method and a list of args return a hook for this method.
		/// Hooks are for methods where we don't want to execute the real method.
		/// For example, we want to avoid reflection.  Instead we would use our own implementation of
		/// reflection in C#, which we call a hook.  The hook could use some parts of the "real" method, 
		/// such as setting up refereces and args so that the user can see what she passed to the hook from
		/// the real method.
		/// </summary>
		internal static MethodHookDelegate TryGetHook(VirtualMachine vm, MethodBase method, CallArgs args)
		{
			MethodHookDelegate result;
			if (!method.TryGetCachedValue<MethodHookDelegate>(out result))
			{

				result = ClrVersionUtility
						.GetClrVersion(vm.Host)
						.TryGetHook(method, args);

				// null means don't check again next time
				method.SetCachedValue<MethodHookDelegate>(result);
			}
			return result;
		}

		private static void AddHook(
						Dictionary<HookKey, MethodHookDelegate> hookDict,
						String className,
						String methodName,
						MethodHookDelegate hook)
		{
			hookDict.Add(new HookKey(className, methodName), hook);
		}

		internal static void AddHookForOneOverloadOnly(
								Dictionary<HookKey, MethodHookDelegate> hookDict,
								String className,
								String methodName,
								String[] overloadToHook,
								MethodHookDelegate hook)
		{
			var hookKey = new HookKey(className, methodName);
			hookKey.ParameterTypesForOverloadsToHook = overloadToHook;
			hookDict.Add(hookKey, hook);
		}

		private static void AddConstructorHook(
						Dictionary<HookKey, MethodHookDelegate> hookDict,
						String className,
						MethodHookDelegate hook)
		{
			AddHook(hookDict, className, ".ctor", hook);
		}

		internal static Slot DelegateConstructorHook(VirtualMachine vm, MethodBase method, CallArgs args)
		{
			return new DelegateSlot(vm.Host, args.Args[0], args.Args[1], method.DeclaringType);
		}

		/// <summary>
		/// If method is a reflection method (we're not sure this works for methods that aren't
		/// defined by mscorlib) return a delegate to invoke a reflection method.
		/// Otherwise return null.
		/// </summary>
		internal static MethodHookDelegate GetHookForPublicReflectionMethod(IHost host, MethodBase method)
		{
			var prefix = "System.Runtime.InteropServices._MethodBase";
			if (method.Name.StartsWith(prefix, StringComparison.Ordinal))
			{
				// we're not sure why but extern methods have their name prefixed with _MethodBase
				// example:  VMTests.3Tests.OpenGenericType
				var realMethod = method.DeclaringType.GetMethod(method.Name.Substring(prefix.Length + 1));
				return GetHookForPublicReflectionMethod(host, realMethod);
			}

			if (!method.IsPublic)
				return null;

			if (method.IsStatic)
				return null;

			var type = method.DeclaringType;

			// if the type is blacklisted, don't check further
			if (!Utility.IsBuiltInType(type, CorElementType.Type))
			{
				KnownType tk;
				if (!KnownTypeMap.TryGetByName(type.FullName, out tk))
					return null;

				switch (tk)
				{
					case KnownType.System_RuntimeMethodHandle:
					case KnownType.System_RuntimeTypeHandle:
					case KnownType.System_String:
					case KnownType.System_Guid:
					case KnownType.System_RuntimeFieldHandle:
					case KnownType.System_Int32:
					case KnownType.System_Double:
					case KnownType.System_Char:
					case KnownType.System_Int64:
						break;
					default:
						if (ClrVersionUtility.GetClrVersion(host).GetReflectionObjectType(type) == ReflectionObjectType.None)
							return null;
						break;
				}
			}

			var name = method.Name;
			// don't check whether hook returns true so we get the opportunity to throw an unimplemented exception
			switch (name)
			{
				default:
					return ExecuteReflectionMethod;
				case "Invoke":
				case "get_MethodHandle":
				case "GetCustomAttributes":
				case "IsDefined":
				case "GetValue":
				case "SetValue":
				case "get_TypeHandle":
				case "get_TypeInitializer":
				case "IsEquivalentTo":
				case "IsInstanceOfType":
				case "GetEnumName":
				case "GetEnumNames":
				case "get_CodeBase":
				case "get_EscapedCodeBase":
				case "get_Evidence":
				case "get_ImageRuntimeVersion":
				case "get_ReflectionOnly":
				case "CreateInstance":
				case "get_ModuleHandle":
					return null;
			}
		}

		internal static Slot ExecuteReflectionMethod(VirtualMachine vm, MethodBase method, CallArgs args)
		{
			var obj = ClrVersionUtility.GetReflectionObject(args.This);
			var prefix = "System.Runtime.InteropServices._MethodBase";
			if (method.Name.StartsWith(prefix, StringComparison.Ordinal))
			{
				// we're not sure why but extern methods have their name prefixed with _MethodBase
				// example:  VMTests.3Tests.OpenGenericType
				method = method.DeclaringType.GetMethod(method.Name.Substring(prefix.Length + 1));
			}

			// hack: the host method ParameterInfo.ToString is returning an empty string so implement
			// it in the host
			var pinfo = obj as ParameterInfo;
			if (pinfo != null && method.Name.Equals("ToString"))
			{
				var parameterUsage = String.Concat(pinfo.ParameterType, " ", pinfo.Name);
				return Utility.GetSlotForString(vm.SlotFactory, parameterUsage);
			}

			return ReflectionSubsystem.InvokeReflection(vm, obj, method, args);
		}

		internal static void AddDefaultHooks(Dictionary<HookKey, MethodHookDelegate> hookDict)
		{
			AddHook(hookDict, "System.String", "get_Length", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.String", "get_Chars", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.String", "LastIndexOf", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.String", "Replace", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.String", "CompareTo", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.String", "ToCharArray", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.String", "ToUpper", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.String", "ToLower", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.String", "StartsWith", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.String", "EndsWith", DefaultMarshaller.Execute);

			AddHook(hookDict, "System.Decimal", "Compare", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "ToString", DefaultMarshaller.Execute);
			AddConstructorHook(hookDict, "System.Globalization.CultureInfo", DefaultMarshaller.Execute);

			AddHook(hookDict, "System.Environment", "get_TickCount", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Convert", "ToDecimal", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Convert", "ToDouble", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Convert", "ToSingle", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Convert", "ToString", DefaultMarshaller.Execute);

			AddHook(hookDict, "System.Math", "Abs", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Acos", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Asin", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Atan", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Atan2", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "BigMul", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Ceiling", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Cos", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Cosh", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Exp", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Floor", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Log", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Log10", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Pow", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Round", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Sin", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Sinh", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Sqrt", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Tan", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Tanh", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Math", "Truncate", DefaultMarshaller.Execute);
			
			AddHook(hookDict, "System.Decimal", "Add", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "Ceiling", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "Divide", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "Floor", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "Multiply", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "Negate", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "Round", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "Subtract", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_Addition", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_Division", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_Equality", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_Explicit", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_GreaterThan", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_GreaterThanOrEqual", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_Implicit", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_Inequality", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_LessThan", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_Modulus", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_Multiply", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Decimal", "op_Subtraction", DefaultMarshaller.Execute);
			AddHook(hookDict, "System.Array", "Clear", ProxyMarshaller.Execute);
		}
	}
}
