/*
 * Translates reflection objects between the running host and the Debugger.Metadata type universe:
 * types, assemblies, modules, methods, parameters, properties and fields go toward LMR, while
 * types, assemblies and fields come back to the host. Types are rebuilt structurally on both
 * sides: nested types through their declaring type, pointer, by-ref and array types through their
 * element type, and constructed generics through their definition plus converted arguments. Only a
 * plain non-nested type is finally looked up by full name in its matching assembly. Members are
 * found by name on the converted declaring type, except methods, which are resolved by metadata
 * token in the matching module.
 */
namespace HostObjectSlot
{
	using System;
	using System.Diagnostics;
	using System.Reflection.Adds;
	using System.Security.Permissions;

	using Microsoft.VisualStudio.Debugger.Metadata;
    using Cab=Microsoft.VisualStudio.Debugger.Metadata.AssemblyName;
    using Type=Microsoft.VisualStudio.Debugger.Metadata.Type;
    using Ilrun;

	/// <summary>
	/// LMR host is defined by the assembly being interpreted.  In our case, the assembly
	/// defines mscorlib and others, but the MD host is the runtime itself.  Thus, we need to
	/// be able to convert System (host) objcets into LMR objects.
	/// </summary>
	internal static class HostAdapter
	{
		/// <summary>
		/// Wraps the helper so that a null lookup becomes a HostObjectConversionException naming
		/// the host type. The helper recurses through this wrapper, so a failure at any depth
		/// throws instead of passing null upward.
		/// </summary>
		internal static Type GetLmrTypeFromHostType(ITypeUniverse universe, System.Type hostType)
		{
			Type answer = GetLmrTypeFromHostTypeHelper(universe, hostType);
			
			if (answer == null)
			{
				throw new HostObjectConversionException(("Unable to convert type to LMR type: " + hostType.ToString()));
			}
			
			return answer;
		}
		
		
		/// <summary>
		/// Nesting is tested before the generic case, so a nested constructed generic is rebuilt
		/// from its declaring type rather than from GetGenericTypeDefinition.
		/// </summary>
		internal static Type GetLmrTypeFromHostTypeHelper(ITypeUniverse universe, System.Type hostType)
		{
			if (hostType.IsNested)
			{
				System.Type declType = hostType.DeclaringType;
				// The lookup by simple name yields the nested definition, and any type arguments
				// are applied below.
				Type answer = GetLmrTypeFromHostType(universe, declType).GetNestedType(hostType.Name, AllBindingFlags);

				// Host reflection gives a nested type of a generic type the enclosing type's
				// arguments as well, so for Outer<int>.Inner<string> both int and string are
				// converted and passed together to MakeGenericType.
				if (hostType.IsGenericType && !hostType.IsGenericTypeDefinition)				
				{
					System.Type[] hostTypeArguments = hostType.GetGenericArguments();
					Type[] lmrTypeArguments = new Type[hostTypeArguments.Length];

					for (int i = 0; i < lmrTypeArguments.Length; i++)
					{
						lmrTypeArguments[i] = GetLmrTypeFromHostType(universe, hostTypeArguments[i]);
					}

					answer = answer.MakeGenericType(lmrTypeArguments);
				}

				return answer;
			}
			else if (hostType.IsPointer)
			{
				System.Type elemType = hostType.GetElementType();
				return GetLmrTypeFromHostType(universe, elemType).MakePointerType();
			}
			else if (hostType.IsByRef)
			{
				System.Type elemType = hostType.GetElementType();
				return GetLmrTypeFromHostType(universe, elemType).MakeByRefType();
			}
			else if (hostType.IsArray)
			{
				System.Type elemType = hostType.GetElementType();
				Type lmrElemType = GetLmrTypeFromHostType(universe, elemType);

				// A single-dimension array can be a zero-based vector (int[]) or a rank-1
				// multidimensional array (int[*]). MakeArrayType() rebuilds the first and
				// MakeArrayType(1) the second, so this test must pick the right call.
				if (IsHostTypeVectorType(hostType))
				{
					return lmrElemType.MakeArrayType();
				}
				else
				{
					return lmrElemType.MakeArrayType(hostType.GetArrayRank());
				}
			}
			else if (hostType.IsGenericType && !hostType.IsGenericTypeDefinition)
			{
				Type genTypeDef = GetLmrTypeFromHostType(universe, hostType.GetGenericTypeDefinition());
				System.Type[] hostTypeArgs = hostType.GetGenericArguments();
				Type[] lmrTypeArgs = new Type[hostTypeArgs.Length];

				for (int i = 0; i < hostTypeArgs.Length; i++)
				{
					lmrTypeArgs[i] = GetLmrTypeFromHostType(universe, hostTypeArgs[i]);
				}

				return genTypeDef.MakeGenericType(lmrTypeArgs);
			}
			else
			{
				System.Reflection.Assembly asm = hostType.Assembly;
				Microsoft.VisualStudio.Debugger.Metadata.Assembly lmrAsm = GetLmrAssemblyFromHostAssembly(universe, asm);
				return lmrAsm.GetType(hostType.FullName);
			}
		}
		
		
		/// <summary>
		/// GetArrayRank is 1 for both int[] and int[*], but only int[] equals int.MakeArrayType(),
		/// so the equality check separates the two forms.
		/// </summary>
		private static bool IsHostTypeVectorType(System.Type type)
		{
			return type.IsArray && type.GetArrayRank() == 1 && type.Equals(type.GetElementType().MakeArrayType());
		}
		
		
		internal static Microsoft.VisualStudio.Debugger.Metadata.Assembly GetLmrAssemblyFromHostAssembly(ITypeUniverse universe, System.Reflection.Assembly hostAssembly)
		{
			// Any resolution failure is turned into a HostObjectConversionException, so callers
			// never receive null.
			Microsoft.VisualStudio.Debugger.Metadata.Assembly answer = universe.ResolveAssembly(new Cab(hostAssembly.GetName()), false);
			
			if (answer == null)
			{
				throw new HostObjectConversionException("Unable to acquire assembly from universe" + hostAssembly.GetName());
			}

			return answer;
		}
		

		/// <summary>
		/// Scans the assemblies already loaded in the current AppDomain and returns the first whose
		/// name passes ReferenceMatchesDefinition against the LMR name. It never loads an assembly,
		/// and when nothing matches it throws AssertedInterpreterExecutionException rather than a
		/// conversion exception.
		/// </summary>
		internal static System.Reflection.Assembly GetHostAssemblyFromLmrAssembly(Microsoft.VisualStudio.Debugger.Metadata.Assembly assembly)
		{
			System.Reflection.Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
			Microsoft.VisualStudio.Debugger.Metadata.AssemblyName lmrName = assembly.GetName();

			foreach (System.Reflection.Assembly potentialMatch in assemblies)
			{
				Cab name = new Cab(potentialMatch.GetName());

				if (Cab.ReferenceMatchesDefinition(name, lmrName))
				{
					return potentialMatch;
				}
			}

			throw new AssertedInterpreterExecutionException("Assembly not loaded in host");
		}
		

		/// <summary>
		/// Mirrors the host-to-LMR conversion, but the vector test comes before the general IsArray
		/// test so that a zero-based single-dimension array becomes T[] and not T[*].
		/// </summary>
		internal static System.Type GetHostTypeFromLmrType(Microsoft.VisualStudio.Debugger.Metadata.Type type)
		{
			if (type.IsNested)
			{
				System.Type declaringType = GetHostTypeFromLmrType(((Microsoft.VisualStudio.Debugger.Metadata.MemberInfo)type).DeclaringType);
				System.Type nestedHostType = declaringType.GetNestedType(((Microsoft.VisualStudio.Debugger.Metadata.MemberInfo)type).Name, (System.Reflection.BindingFlags)AllBindingFlags);

				// Here generic-ness is read from the host nested type, while openness is read from
				// the LMR type, so an open nested definition is returned without any arguments
				// applied.
				if (nestedHostType.IsGenericType && !type.IsGenericTypeDefinition)
				{
					Microsoft.VisualStudio.Debugger.Metadata.Type[] lmrTypeArguments = type.GetGenericArguments();
					System.Type[] hostTypeArguments = new System.Type[lmrTypeArguments.Length];

					for (int i = 0; i < lmrTypeArguments.Length; i++)
					{
						hostTypeArguments[i] = GetHostTypeFromLmrType(lmrTypeArguments[i]);
					}

					return nestedHostType.MakeGenericType(hostTypeArguments);
				}

				return nestedHostType;
			}
			else if (type.IsGenericType && !type.IsGenericTypeDefinition)
			{
				System.Type genericTypeDef = GetHostTypeFromLmrType(type.GetGenericTypeDefinition());
				Microsoft.VisualStudio.Debugger.Metadata.Type[] lmrTypeArgs = type.GetGenericArguments();
				System.Type[] hostTypeArgs = new System.Type[lmrTypeArgs.Length];

				for (int i = 0; i < lmrTypeArgs.Length; i++)
				{
					hostTypeArgs[i] = GetHostTypeFromLmrType(lmrTypeArgs[i]);
				}

				return genericTypeDef.MakeGenericType(hostTypeArgs);
			}
			else if (LmrPlumbing.IsVector(type))
			{
				return GetHostTypeFromLmrType(type.GetElementType()).MakeArrayType();
			}
			else if (type.IsArray)
			{
				return GetHostTypeFromLmrType(type.GetElementType()).MakeArrayType(type.GetArrayRank());
			}
			else if (type.IsPointer)
			{
				System.Type elemType = GetHostTypeFromLmrType(type.GetElementType());
				return elemType.MakePointerType();
			}
			else if (type.IsByRef)
			{
				System.Type elemType = GetHostTypeFromLmrType(type.GetElementType());
				return elemType.MakeByRefType();
			}
			
			System.Reflection.Assembly assembly = GetHostAssemblyFromLmrAssembly(type.Assembly);
			string fullName = type.FullName;
			return assembly.GetType(fullName);
		}
		
		
		/// <summary>
		/// The module is matched by ScopeName inside the converted assembly, and a missing module
		/// throws.
		/// </summary>
		internal static Microsoft.VisualStudio.Debugger.Metadata.Module GetLmrModuleFromHostModule(ITypeUniverse universe, System.Reflection.Module module)
		{
			Microsoft.VisualStudio.Debugger.Metadata.Assembly asm = GetLmrAssemblyFromHostAssembly(universe, module.Assembly);
			string scopeName = module.ScopeName;
			Microsoft.VisualStudio.Debugger.Metadata.Module answer = asm.GetModule(scopeName);
			
			if (answer == null)
			{
				throw new HostObjectConversionException("Unable to locate module " + scopeName);
			}

			return answer;
		}


		internal static ParameterInfo GetLmrParameterFromHostParameter(ITypeUniverse universe, System.Reflection.ParameterInfo param)
		{
			System.Reflection.MemberInfo member = param.Member;
			
			if (!(member is System.Reflection.MethodBase))
			{
				throw new HostObjectConversionException("Encountered parameter whose Member is not a Method");
			}

			MethodBase mb = GetLmrMethodBaseFromHostMethodBase(universe, (System.Reflection.MethodBase)member);

			// Reflection gives the return parameter Position -1, so a non-negative position
			// indexes the converted method's parameter array. A constructor has no return
			// parameter, so that case falls through to the throw.
			if (param.Position >= 0)
			{
				return mb.GetParameters()[param.Position];
			}
			else if (mb is MethodInfo)
			{
				return ((MethodInfo)mb).ReturnParameter;
			}

			throw new HostObjectConversionException("Could not convert ParameterInfo to LMR type");
		}

		
		internal static System.Reflection.FieldInfo GetHostFieldFromLmrField(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo fi)
		{
			// The declaring type is converted, and the field is then found by name with every
			// access and binding kind.
			return GetHostTypeFromLmrType(fi.DeclaringType).GetField(fi.Name, (System.Reflection.BindingFlags)AllBindingFlags);
		}


		internal static PropertyInfo GetLmrPropertyInfoFromHostPropertyInfo(ITypeUniverse universe, System.Reflection.PropertyInfo pi)
		{
			// The declaring type is converted first, and a missing property is reported with both
			// its own name and the type's name.
			PropertyInfo answer = GetLmrTypeFromHostType(universe, pi.DeclaringType).GetProperty(pi.Name, AllBindingFlags);
			
			if (answer == null)
			{
				throw new HostObjectConversionException(String.Format("Expected property \"{0}\" to be accessible from type \"{1}\"", pi.Name, pi.DeclaringType));
			}

			return answer;
		}


		internal static FieldInfo GetLmrFieldInfoFromHostFieldInfo(ITypeUniverse universe, System.Reflection.FieldInfo fi)
		{
			// As with properties, the declaring type is converted first and a missing field throws
			// with both names.
			Type type = GetLmrTypeFromHostType(universe, fi.DeclaringType);
			FieldInfo answer = type.GetField(fi.Name, AllBindingFlags);
			
			if (answer == null)
			{
				throw new HostObjectConversionException(String.Format("Unable to locate field \"{0}\" in type \"{1}\"", fi.Name, type));
			}
			
			return answer;
		}

		
		/// <summary>
		/// Resolution goes through the module, so the LMR module must use the same metadata tokens
		/// as the host module.
		/// </summary>
		internal static MethodBase GetLmrMethodBaseFromHostMethodBase(ITypeUniverse universe, System.Reflection.MethodBase mb)
		{
			Microsoft.VisualStudio.Debugger.Metadata.Module mod = GetLmrModuleFromHostModule(universe, mb.Module);

			if (mod == null)
			{
				throw new HostObjectConversionException("Expected module to be present from type universe");
			}

			// A generic method instantiation carries its definition's token, so this resolves the
			// open definition, and the instantiation is rebuilt below. For example,
			// Enumerable.Select<int,string> resolves to Select<,> and is then instantiated with
			// the converted int and string.
			MethodBase metadataAnswer = mod.ResolveMethod(mb.MetadataToken);

			if (metadataAnswer == null)
			{
				throw new HostObjectConversionException("Expected method " + mb.Name + " to be present in module " + mb.Module);
			}

			if (mb.IsGenericMethod)
			{
				System.Type[] types = mb.GetGenericArguments();
				Microsoft.VisualStudio.Debugger.Metadata.Type[] lmrTypes = new Microsoft.VisualStudio.Debugger.Metadata.Type[types.Length];

				for (int i = 0, len = types.Length; i < len; i++)
				{
					lmrTypes[i] = GetLmrTypeFromHostType(universe, types[i]);
				}

				// Constructors cannot be generic, so a generic method here is always a MethodInfo
				// and the cast holds.
				MethodInfo lmrGenericMethod = ((MethodInfo)metadataAnswer).MakeGenericMethod(lmrTypes);

				if (lmrGenericMethod == null)
				{
					throw new HostObjectConversionException("Unable to instantiate generic method " + mb.Name);
				}

				return lmrGenericMethod;
			}
			
			return metadataAnswer;
		}
		
		
		/// <summary>
		/// Public, NonPublic, Static and Instance together let every name lookup find a member
		/// whatever its access or binding. The host-direction calls cast this same numeric value to
		/// System.Reflection.BindingFlags.
		/// </summary>
		private static readonly Microsoft.VisualStudio.Debugger.Metadata.BindingFlags AllBindingFlags = (Microsoft.VisualStudio.Debugger.Metadata.BindingFlags.Public | Microsoft.VisualStudio.Debugger.Metadata.BindingFlags.NonPublic | Microsoft.VisualStudio.Debugger.Metadata.BindingFlags.Static | Microsoft.VisualStudio.Debugger.Metadata.BindingFlags.Instance);
    }
}
