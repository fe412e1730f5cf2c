using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Symbols;
using Microsoft.VisualStudio.Debugger.CustomRuntimes;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Stepping;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.ComponentInterfaces;
using Microsoft.VisualStudio.Debugger.Native;

using BindingFlags = Microsoft.VisualStudio.Debugger.Metadata.BindingFlags;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using MethodInfo = Microsoft.VisualStudio.Debugger.Metadata.MethodInfo;
using Module = Microsoft.VisualStudio.Debugger.Metadata.Module;
using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using System.Reflection.Adds;
using Microsoft.MetadataReader;
using System.Collections.ObjectModel;
using Ilrun;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Microsoft.VisualStudio.Debugger.Interop;
using System.Diagnostics;
using Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
	/// <summary>
	/// The type system used for the VIL Visual Studio Host.
	/// </summary>
	public class VilTypeSystem
	{
		/// <summary>
		/// Create new type system instance for the specified global context.
		/// </summary>
		internal VilTypeSystem(VSGlobalContext context)
		{
			this.m_context = context;
		}

		private VSGlobalContext m_context;

		/// <summary>
		/// The global context for this type system's host.
		/// </summary>
		internal VSGlobalContext GlobalContext
		{
			get
			{
				return m_context;
			}
		}

		private Dictionary<Assembly, VilAssemblyHandle> m_assemblyHandles= new Dictionary<Assembly, VilAssemblyHandle>();

		/// <summary>
		/// Given an LMR assembly, return the corresponding DKM app domain.
		/// </summary>
		public static DkmClrAppDomain GetAppDomainOfAssembly(Assembly assembly)
		{
			CorAppDomain corAppDomain = CorDebugUtility.GetAppDomainForAssembly(assembly);
			DkmClrRuntimeInstance runtime = ((VSGlobalContext)corAppDomain.Process.GlobalContext).RuntimeInstance;
			DkmProcess process = runtime.Process;
			if (process.IsUnloaded)
			{
				throw new DkmException(DkmExceptionCode.E_PROCESS_DESTROYED);
			}

			DkmClrAppDomain res = runtime.FindAppDomain(corAppDomain.Id);
			if (res == null)
			{
				throw new ArgumentException("App domain not found", "assembly");
			}
			return res;
		}

		/// <summary>
		/// Load a new synthetic assembly for the given DKM app domain.
		/// </summary>
		public VilAssemblyHandle LoadSyntheticAssemblyFromBytes(DkmClrAppDomain appDomain, ReadOnlyCollection<byte> assemblyBytes)
		{
			using (LocalContextWrapper localContext = m_context.CreateLocalContext(appDomain))
			{
				DkmReadOnlyByteCollection dkmAssemblyBytesCollection = assemblyBytes as DkmReadOnlyByteCollection;
				if (dkmAssemblyBytesCollection == null)
				{
					throw new NotSupportedException("Expecting underlying collection to be a DkmReadOnlyByteCollection");
				}
				Assembly result = localContext.Resolver.LoadAssemblyFromNativeMemory(dkmAssemblyBytesCollection.ItemsPtr, dkmAssemblyBytesCollection.Count, dkmAssemblyBytesCollection, fAllowUnload: true);
				if (result == null)
				{
					throw new ArgumentException("Unable to load synthetic assembly");
				}
				VilAssemblyHandle vilAssemblyHandle = new VilAssemblyHandle(this, result);

				// Save the handle in a map so we can get it later.
				m_assemblyHandles[result] = vilAssemblyHandle;
				return vilAssemblyHandle;
			}
		}

		/// <summary>
		/// Return the LMR type given a DKM CLR type.
		/// </summary>
		public Type GetLmrType(DkmClrType dkmType)
		{
			using (m_context.CreateLocalContext(dkmType.AppDomain))
			{
				return GetLmrTypeInternal(dkmType);
			}
		}

		/// <summary>
		/// Resolve a system type for the given DKM app domain. Always returns the type defined in
		/// the system assembly (corlib or System.Private.CoreLib, depending on the runtime version).
		/// </summary>
		public Type ResolveSystemType(DkmClrAppDomain appDomain, string typeName)
		{
			using (LocalContextWrapper localContext = m_context.CreateLocalContext(appDomain))
			{
				return localContext.Resolver.GetSystemAssembly().GetType(typeName);
			}
		}

		/// <summary>
		/// Return LMR module corresponding to given DKM CLR module instance.
		/// </summary>
		public Module GetLmrModuleForDkmClrModuleInstance(DkmClrModuleInstance dkmModule)
		{
			using (m_context.CreateLocalContext(dkmModule.AppDomain))
			{
				return VSHostUtilities.GetCorModule(m_context, dkmModule).LmrModule;
			}
		}

		/// <summary>
		/// Given a DKM CLR module instance, resolve a DKM type by name. Token only, so no generic type 
		/// supported.
		/// </summary>
		public DkmClrType ResolveTypeName(DkmClrModuleInstance clrModuleInstance, string typeName, ReadOnlyCollection<DkmClrType> genericParameters)
		{
			using (m_context.CreateLocalContext(clrModuleInstance.AppDomain))
			{
				Type type = VSHostUtilities.GetCorModule(m_context, clrModuleInstance).LmrModule.GetType(typeName);
				if (type == null)
				{
					throw new ArgumentException("Type name not found");
				}
				return DkmClrType.Create(clrModuleInstance, type.MetadataToken, genericParameters);
			}
		}

		/// <summary>
		/// Resolve a method name, given a DKM type. Will generate an exception if there are more
		/// than one method matching the given method name.
		/// </summary>
		public DkmClrMethodId ResolveMethodName(DkmClrType clrType, string methodName, DkmClrType[] dkmParameterTypes)
		{
			using (m_context.CreateLocalContext(clrType.AppDomain))
			{
				Type type = GetLmrTypeInternal(clrType);

				Type[] parameterTypes = GetLmrTypeArrayInternal(dkmParameterTypes);
				MethodInfo methodInfo;
				if (parameterTypes == null)
				{
					methodInfo = type.GetMethod(methodName, BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				}
				else
				{
					methodInfo = type.GetMethod(methodName, BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameterTypes, null);
				}

				if (methodInfo == null)
				{
					throw new ArgumentException("Method name not found");
				}

				CorFunction corMethod = CorDebugUtility.GetCorFunctionForMethodX(methodInfo);
				return new DkmClrMethodId(methodInfo.MetadataToken, (uint)corMethod.CurrentVersion);
			}
		}

		/// <summary>
		///  Get an LMR Method object from a DKM CLR module instance and a token.
		/// </summary>
		public MethodBase ResolveMethod(DkmClrModuleInstance module, int methodToken)
		{
			using (LocalContextWrapper localContext = m_context.CreateLocalContext(module.AppDomain))
			{
				return localContext.Resolver.ResolveModule(module.Mvid).ResolveMethod(methodToken);
			}
		}

		/// <summary>
		/// Return the LMR assembly for the supplied DKM CLR module instance.
		/// </summary>
		public Assembly GetModuleAssembly(DkmClrModuleInstance clrmodule)
		{
			using (m_context.CreateLocalContext(clrmodule.AppDomain))
			{
				return VSHostUtilities.GetCorModule(m_context, clrmodule).LmrModule.Assembly;
			}
		}

		/// <summary>
		/// Return the signatures of the local variables as an array of bytes. Called from expression
		/// evaluator DLL.
		/// </summary>
		public byte[][] GetMethodLocalSignatures(DkmClrModuleInstance clrmodule, int mdmethodToken)
		{
			using (m_context.CreateLocalContext(clrmodule.AppDomain))
			{
				Module m = VSHostUtilities.GetCorModule(m_context, clrmodule).LmrModule;
				MethodBody cb = DefaultHostUtility.GetMethodBodyNoThrow(m.ResolveMethod(mdmethodToken));
				IList<LocalVariableInfo> lvi = cb == null ? new List<LocalVariableInfo>() : cb.LocalVariables;
				byte[][] ret = new byte[lvi.Count][];
				for (int i = 0; i < lvi.Count; i++)
				{
					SignatureHelper helper = SignatureHelper.GetTypeSigToken(m, lvi[i].LocalType);
					ret[i] = helper.GetSignature();
				}
				return ret;
			}
		}

		/// <summary>
		/// Given the name of a class, its method, and argument as an array of string, find
		/// a corresponding metadata token. Called from the expression evaluator DLL when an
		/// function that calls methods is evaluated.
		/// </summary>
		public void GetMethodMetadataToken(DkmClrAppDomain appDomain, string className, string methodName, string[] arguments, out int token)
		{
			token = 0;

			using (LocalContextWrapper localContext = m_context.CreateLocalContext(appDomain))
			{
				ITypeUniverse universe = localContext.Resolver;

				Type type = FindTypeByName(universe, className);
				if (type == null)
				{
					return;
				}

				MethodInfo methodInfo;
				if (arguments == null)
				{
					methodInfo = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				}
				else
				{
					Type[] argTypes = new Type[arguments.Length];
					int i = 0;
					foreach (string argType in arguments)
					{
						bool byRef = false;
						bool isArray = false;
						string typeName = argType;

						if (argType.EndsWith("&"))
						{
							byRef = true;
							typeName = argType.Remove(argType.Length - 1);
						}
						else if (argType.EndsWith("[]"))
						{
							isArray = true;
							typeName = argType.Remove(argType.Length - 2);
						}

						Type lmrType = FindTypeByName(universe, typeName);

						if (lmrType == null)
						{
							return;
						}

						if (byRef)
						{
							lmrType = lmrType.MakeByRefType();
						}
						else if (isArray)
						{
							lmrType = lmrType.MakeArrayType();
						}
						argTypes[i++] = lmrType;
					}

					methodInfo = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, argTypes, null);
				}

				if (methodInfo == null)
				{
					return;
				}

				token = methodInfo.MetadataToken;
			}
		}

		private static Type FindTypeByName(ITypeUniverse universe, string name)
		{
			CorElementType et;
			if (CorTypeMap.TryGetByName(name, out et))
			{
				return universe.GetBuiltInType(et);
			}

			return KnownTypeMap.TryGetByName(name, out KnownType kt) ?
				universe.GetKnownType(kt) :
				null;
		}

		/// <summary>
		/// Return the list of generic parameter names defined on the frame. Called from 
		/// expression evaluator DLL concerning async frames.
		/// </summary>
		public string[] GetGenericParameterNamesForFrame(DkmStackWalkFrame frame)
		{
			using (LocalContextWrapper localContext = m_context.CreateLocalContext(frame))
			{
				CorType[] cParameters;

				if ((frame.Flags & DkmStackWalkFrameFlags.ReturnStackFrame) != 0)
				{
					cParameters = ((AsyncReturnStackFrame)m_context.EngineCallback.GetAsyncReturnStackFrame(frame)).GenericTypeParameters;
				}
				else
				{
					CorFrame corFrame = localContext.GetActiveFrameNoThrow();
					if (corFrame == null)
					{
						return new string[0];
					}

					try
					{
						cParameters = corFrame.TypeParameters;
					}
					catch (COMException) // ICorDebugFrame::GetTypeParameters returns this HR normally (CORDBG_E_IL_VAR_NOT_AVAILABLE)
					{
						return new string[0];
					}
				}

				string[] parameters = new string[cParameters.Length];
				int i = 0;
				foreach (CorType type in cParameters)
				{
					try
					{
						parameters[i] = type.LmrType.AssemblyQualifiedName;
					}
					catch (BaseResolutionFailureException)
					{
						parameters[i] = string.Empty;
					}
					++i;
				}
				return parameters;

			}
		}

		/// <summary>
		/// Gets the loaded metadata bytes of the assembly to the corresponding middle 
		/// mgd pointer of LMR. Called from expression compilation DLL.
		/// </summary>
		public IntPtr LoadMetadataBytesPtrForAssemblyManifest(DkmClrAppDomain appDomain, string assemblyName, out System.Guid mvid, out uint size)
		{
			using (LocalContextWrapper localContext = m_context.CreateLocalContext(appDomain))
			{
				AssemblyResolver resolver = localContext.Resolver;
				Assembly assembly = ((CachedTypeUniverse)resolver).ResolveAssembly(new AssemblyName(assemblyName), throwOnError: false);
				if (assembly == null)
				{
					Marshal.ThrowExceptionForHR(unchecked((int)0x80131C35), new IntPtr(-1));
				}
				Module module = assembly.ManifestModule;
				mvid = module.ModuleVersionId;
				System.Reflection.Adds.MetadataFileAndRvaResolver metadataFileAndRvaResolver = resolver.GetMetadataForModule(module) as System.Reflection.Adds.MetadataFileAndRvaResolver;
				if (metadataFileAndRvaResolver == null)
				{
					// Nope, must be a synthetic assembly. Get the raw bytes from the DKM.
					DkmClrModuleInstance moduleInstance = appDomain.FindClrModuleInstance(mvid);
					if (moduleInstance == null)
					{
						Marshal.ThrowExceptionForHR(unchecked((int)0x80131C35), new IntPtr(-1));
					}
					return moduleInstance.GetMetaDataBytesPtr(out size);
				}
				IntPtr result = metadataFileAndRvaResolver.GetMetadataBytesPtr(out size);
				if (result == IntPtr.Zero)
				{
					Marshal.ThrowExceptionForHR(unchecked((int)0x80131C35), new IntPtr(-1));
				}
				return result;
			}
		}

		/// <summary>
		/// Versions the above method that copies the data to a byte array..
		/// </summary>
		public byte[] LoadMetadataBytesPtrForAssemblyManifest(DkmClrAppDomain appDomain, string assemblyName, out System.Guid mvid)
		{
			IntPtr ptr = LoadMetadataBytesPtrForAssemblyManifest(appDomain, assemblyName, out mvid, out uint size);
			byte[] bytes = new byte[size];
			Marshal.Copy(ptr, bytes, 0, (int) size);
			return bytes;
		}

		/// <summary>
		/// Given the name of an assembly, find its MVID. Called from expression compilation
		/// DLL to generate IL bytes from an expression.
		/// </summary>
		public Guid ResolveMvidByAssemblyName(DkmClrAppDomain appDomain, string assemblyName)
		{
			using (LocalContextWrapper localContext = m_context.CreateLocalContext(appDomain))
			{
				Assembly assembly = ((CachedTypeUniverse)localContext.Resolver).ResolveAssembly(new AssemblyName(assemblyName), throwOnError: false);
				if (assembly == null)
				{
					throw new System.IO.FileNotFoundException();
				}
				return assembly.ManifestModule.ModuleVersionId;
			}
		}

		/// <summary>
		/// Return the intrinsic method assembly as a byte pointer. Called from expression
		/// compilation DLL.
		/// </summary>
		public IntPtr GetIntrinsicAssemblyBytesPtr(out uint size)
		{
			using (LocalContextWrapper localContext = new LocalContextWrapper(m_context))
			{
				return ((MetadataFileAndRvaResolver)localContext.GlobalContext.GetIntrinsicMethodsAssemblyFile()).GetMetadataBytesPtr(out size);
			}
		}

		// ==================
		// === Not public ===
		// ==================

		/// <summary>
		/// With a synthetic assembly, we have to create an assembly handle when it's loaded,
		/// and dispose of it when done.
		/// </summary>
		internal VilAssemblyHandle TryCopyHandle(Assembly assembly)
		{
			if (m_assemblyHandles.TryGetValue(assembly, out VilAssemblyHandle value))
			{
				return value.Copy();
			}
			return null;
		}

		internal void InternalReleaseAssembly(Assembly assembly)
		{
			AssemblyResolver resolver = (AssemblyResolver) LmrPlumbing.GetTypeUniverseForAssembly(assembly);
			using (LocalContextWrapper localContext = new LocalContextWrapper(resolver))
			{
				if (!resolver.IsDisposed)
				{
					m_assemblyHandles.Remove(assembly);
					resolver.UnloadAssembly(assembly);
				}
			}
		}

		internal ReadOnlyCollection<DkmClrType> GetDkmTypeCollection(Type[] types)
		{
			if (types == null)
			{
				return null;
			}

			DkmClrType[] dkmTypes = new DkmClrType[types.Length];
			for (int i = 0; i < types.Length; ++i)
			{
				dkmTypes[i] = GetDkmType(types[i]);
			}

			return new ReadOnlyCollection<DkmClrType>(dkmTypes);
		}

		internal DkmClrType GetDkmType(Type type)
		{
			_ = type.Module;

			_ = m_context.RuntimeInstance;

			if (m_context.EngineCallback == null)
			{
				throw new InvalidOperationException("This method can only be used when the debug engine is Concord");
			}

			DkmClrAppDomain localContextDomain = m_context.GetVSLocalContext().AppDomain;

			return m_context.EngineCallback.GetDkmClrType(localContextDomain, type);
		}

		/// <summary>
		/// Returns the LMR type for the given DKM CLR type.
		/// </summary>
		internal Type GetLmrTypeInternal(DkmClrType dkmType)
		{
			Module lmrModule;

			if (dkmType.SyntheticMvid != Guid.Empty)
			{
				// Synthetic assemblies don't have DkmModuleInstances, so we'll call out using the 
				// MVID
				lmrModule = m_context.GetVSLocalContext().Resolver.GetSyntheticModule(dkmType.SyntheticMvid);
			}
			else
			{
				// Otherwise we have a real module to pass to the bridge.
				lmrModule = VSHostUtilities.GetCorModule(m_context, dkmType.ModuleInstance).LmrModule;
			}

			Token metadataToken = new Token(dkmType.Token);
			if (metadataToken.IsType(TokenType.GenericPar))
			{
				// We don't have a real metadata resolver, so resolving gets tricky.
				// We basically need to create a wrapper object that we can use to carry
				// the type variable to the functions that need it.
				MetadataOnlyModule cachedModule = (MetadataOnlyModule)lmrModule;
				return cachedModule.Factory.CreateTypeVariable(cachedModule, metadataToken);
			}

			// Check if this is an element type (pointer, byref, or array)
			if (dkmType.ElementType != null)
			{
				Type containedType = GetLmrTypeInternal(dkmType.ElementType);
				switch ((CorElementType)dkmType.CorElementType)
				{
					case CorElementType.Array:
						return containedType.MakeArrayType(dkmType.ArrayRank);
					case CorElementType.ZeroBasedArray:
						return containedType.MakeArrayType();
					case CorElementType.Pointer:
						return containedType.MakePointerType();
					case CorElementType.ByRef:
						return containedType.MakeByRefType();
				}
			}

			if ((CorElementType)dkmType.CorElementType == CorElementType.FunctionPointer)
			{
				return GetFunctionPointerType(dkmType);
			}

			// Go through generic parameters and check whether there are any unbound generic parameters.
			// If there are, the resolved type will also be a generic parameter.

			bool hasBoundGenericParameters = false;
			Type[] genericParameters = null;

			if (dkmType.GenericArguments != null)
			{
				genericParameters = GetLmrTypeArrayInternal(dkmType.GenericArguments);
				foreach (Type p in genericParameters)
				{
					if (!p.IsGenericParameter)
					{
						hasBoundGenericParameters = true;
						break;
					}
				}
			}

			Type type = lmrModule.ResolveType(dkmType.Token, genericParameters, null);
			if (type == null)
			{
				throw new InvalidOperationException("Unable to get LMR Type for this DkmClrType");
			}

			if (hasBoundGenericParameters)
			{
				type = type.MakeGenericType(genericParameters);
			}

			return type;
		}

		private Type GetFunctionPointerType(DkmClrType dkmType)
		{
			Type returnType = GetLmrTypeInternal(dkmType.FunctionPointerReturnType);
			Type[] argumentTypes = GetLmrTypeArrayInternal(dkmType.FunctionPointerArgumentTypes);
			return new MetadataOnlyFunctionPointerType(returnType, new List<Type>(argumentTypes));
		}

		internal Type[] GetLmrTypeArrayInternal(System.Collections.Generic.IList<DkmClrType> dkmTypes)
		{
			Type[] types = null;
			if (dkmTypes != null)
			{
				types = new Type[dkmTypes.Count];
				for (int i = 0; i < dkmTypes.Count; ++i)
				{
					types[i] = GetLmrTypeInternal(dkmTypes[i]);
				}
			}

			return types;
		}
	}

	internal class VSCorDebugExtensions : PrivateCorDebugExtensions
	{
		internal override int GetAppDomainId(CorObjectValue appDomainObject)
		{
			int managedAppDomainId = base.GetAppDomainId(appDomainObject);

			if (TestOptions.CrossCheckAppDomainIdsWithNativeEE && CorValueUtility.IsClrV4(appDomainObject))
			{
				if (GetIdFromAppDomainCorValueUsingNativeEE(appDomainObject) != managedAppDomainId)
				{
					throw new InvalidOperationException("App domain id from native evaluation does not match managed app domain id");
				}
			}

			return managedAppDomainId;
		}

		// System.AppDomain keeps the address of the runtime's native AppDomain in its _pDomain field.
		private static ulong GetAddressOfNativeAppDomainStructure(ICorValue cvAppDomain)
		{
			FieldInfo pDomain = cvAppDomain.LmrType.GetField("_pDomain", BindingFlags.Instance | BindingFlags.NonPublic);
			ICorValue fieldValue;
			if (pDomain == null || HRUtility.Failed(cvAppDomain.CastToObjectValue().TryGetFieldValue(pDomain, out fieldValue)))
			{
				throw new InvalidOperationException("AppDomain._pDomain is not available");
			}
			byte[] bytes = fieldValue.CastToGenericValue().GetValueAsByteArray();
			return bytes.Length >= 8 ? BitConverter.ToUInt64(bytes, 0) : BitConverter.ToUInt32(bytes, 0);
		}

		// Manually evaluate (((AppDomain*) appDomainObject)->m_dwId.m_dwId) as an int.
		private static int GetIdFromAppDomainCorValueUsingNativeEE(ICorValue cvAppDomain)
		{
			ulong appDomainObjectAddress = GetAddressOfNativeAppDomainStructure(cvAppDomain);
			string appDomainIdPath = string.Format(
				CultureInfo.InvariantCulture, "{{,,clr.dll}}((AppDomain*){0})->m_dwId.m_dwId", appDomainObjectAddress);

			string appDomainIdString;
			int result;
			if (int.TryParse(EvaluateNativeExpression(Plumbing.GetGlobalContext(cvAppDomain), appDomainIdPath, out appDomainIdString), out result))
			{
				return result;
			}

			throw new InvalidOperationException();
		}

		public static string EvaluateNativeExpression(GlobalContext context, string exprText, out string type)
		{
			IDebugProperty2 ppExpr = null;
			try
			{
				if (((LocalContextWrapper)context.GetLocalContext()).Binder.EvaluateNativeExpression(exprText, 0u, 1000, out ppExpr) != 0)
				{
					throw new InvalidOperationException("Error evaluating native expression: " + exprText);
				}

				DEBUG_PROPERTY_INFO[] array = new DEBUG_PROPERTY_INFO[1];

				if (ppExpr.GetPropertyInfo(enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_VALUE | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_TYPE, 10u, 1000u, null, 0u, array) == 0)
				{
					string bstrValue = array[0].bstrValue;
					type = array[0].bstrType;
					return bstrValue;
				}

				throw new InvalidOperationException("Error evaluating native expression: " + exprText);
			}
			finally
			{
				if (ppExpr != null)
				{
					MarshalUtils.XPlatReleaseComObject(ppExpr);
				}
			}
		}
	}
}
