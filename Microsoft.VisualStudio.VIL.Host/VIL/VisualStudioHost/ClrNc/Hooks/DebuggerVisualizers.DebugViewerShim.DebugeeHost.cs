/*
 * Interpreter hooks that take over the debug viewer shim's proxy creation for natively compiled
 * targets. CreateNonVisualProxyConstructorInternal turns a proxy type name into a small numeric
 * id, kept in a static name-to-id dictionary, and returns that id.
 * CreateNonVisualProxyObjectInternal later takes the id back, finds the name, resolves it to a
 * type, picks a one-argument constructor that accepts the value and runs it through the virtual
 * machine. Names resolve either through a $index_ prefix naming a module by its index, or by
 * searching built-in, known, system-assembly and then app-domain module types; hits from the
 * app-domain search are cached. The id table must be filled by the first hook before the second
 * can succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Clr.NativeCompilation;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using ConstructorInfo = Microsoft.VisualStudio.Debugger.Metadata.ConstructorInfo;
using ParameterInfo = Microsoft.VisualStudio.Debugger.Metadata.ParameterInfo;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost.ClrNc.Hooks
{
    static class DebuggerVisualizers_DebugViewerShim_DebugeeHost
    {
        /// <summary>
        /// Maps proxy type name to id. Ids start at 1 and grow by one per new name, and no entry is
        /// ever removed, so an id keeps naming the same type.
        /// </summary>
        static Dictionary<string, Int16> m_VisualizerTypeOID = new Dictionary<string, short>();

        [MethodHook]
        internal static Slot CreateNonVisualProxyConstructorInternal(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Of the six arguments, only the fourth, the proxy type name, is read.
            if (args.Args.Length != 6)
            {
                throw new InterpreterExecutionException();
            }

            string proxyName = SlotDecoder.GetAsString(args.Args[3]);
            Int16 oid;
            
            /*
             * Our live implementation uses OID as the proxy ID, since we can't encode something like a type
             * name in DKM.
             */
            if (m_VisualizerTypeOID.TryGetValue(proxyName, out oid))
            {
                return Utility.GetSlotForShort(vm.SlotFactory, oid);
            }
            else
            {
                // For example, with two names already registered, a third new name gets id 3;
                // calls that repeat a name get back its existing id.
                oid = (Int16) (m_VisualizerTypeOID.Count + 1);
                m_VisualizerTypeOID.Add(proxyName, oid);
                return Utility.GetSlotForShort(vm.SlotFactory, oid);
            }
        }

        /// <summary>
        /// Keyed by app-domain id followed by type name, so the same name in different app domains
        /// is cached separately. Only hits from the module search are stored.
        /// </summary>
        static Dictionary<string, Type> s_typeCache = new Dictionary<string, Type>();

        [MethodHook]
        internal static Slot CreateNonVisualProxyObjectInternal(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Argument 0 is the id returned by the constructor hook, and argument 1 is the value
            // to wrap.
            if (args.Args.Length != 2)
            {
                throw new InterpreterExecutionException();
            }

            /* 
             * We use an OID in place of a type name.
             * m_VisualizerTypeOID is populated by the call to CreateNonVisualProxyConstructorInternal.
             */
            int oid = SlotDecoder.GetAsInt32(args.Args[0]);
            string proxyName = null;
            // Reverse lookup by linear scan over the id table, comparing after narrowing the id to
            // short.
            foreach (KeyValuePair<string, short> kvp in m_VisualizerTypeOID)
            {
                if (kvp.Value == (short)oid)
                {
                    proxyName = kvp.Key;
                    break;
                }
            }
            if (proxyName == null)
            {
                throw new InterpreterExecutionException();
            }

            Type type = GetTypeFromPNQualifiedName(vm, proxyName);
            if (type == null)
            {
                throw new InterpreterExecutionException();
            }

            // IL deals with generics differently than reflection does.
            if (type.IsGenericType)
            {
                // The resolved name gives an open generic definition. It is closed with the
                // generic arguments of the value's own type, so a value of type List<int> yields
                // the proxy type closed over int.
                type = type.MakeGenericType(args.Args[1].GetTypeX().GetGenericArguments());
                if (type == null)
                {
                    throw new InterpreterExecutionException();
                }
            }


            Type valueType = args.Args[1].GetTypeX();

            ConstructorInfo ctor = null;
            // Figure out what constructor to call.
            // First, try the most specific constructor.
            ctor = type.GetConstructor(new Type[] { valueType });
            // No exact match, so fall back to the first one-parameter constructor whose parameter
            // type accepts the value's type, such as a base class or interface.
            if (ctor == null)
            {
                // The user may have provided a proper inheritence parameter, so enumerate constructors
                // to find a valid one that fits the exactParameterType.
                foreach (ConstructorInfo testCtor in type.GetConstructors())
                {
                    ParameterInfo[] parameters = testCtor.GetParameters();

                    // Must be one parameter.
                    if (parameters == null || parameters.Length != 1)
                    {
                        continue;
                    }

                    ParameterInfo param = parameters[0];
                    if(param.ParameterType.IsAssignableFrom(valueType))
                    {
                        ctor = testCtor;
                        break;
                    }
                }
            }
            // The last resort is a constructor taking Object. If that is also missing, the
            // debuggee sees an InvalidProgramException rather than an interpreter failure.
            if (ctor == null)
            {
                // Default constructor, which takes O as an Argument.
                ctor = type.GetConstructor(new Type[] { vm.TypeUniverse.GetBuiltInType(CorElementType.Object) });
                if (ctor == null)
                {
                    throw vm.GetBuiltInSystemException(KnownType.InvalidProgramException, DefaultHostResources.ProxyCreationFailed, null);
                }
            }

            // The constructor runs in the interpreter with the value as its only argument, and its
            // result slot is returned as the proxy.
            CallArgs cargs = new CallArgs();
            cargs.Args = new Slot[1];
            cargs.Args[0] = args.Args[1];
            return vm.ExecuteMethod(ctor, cargs);
        }

        /// <summary>
        /// Example: "$12_Ns.Outer+Inner" takes index 12, finds the module with that index, strips
        /// its extension, resolves that assembly and looks up "Ns.Outer+Inner" in it. A $ name
        /// without an underscore, or a name without $, goes to GetTypeByName. Returns null when the
        /// index or the assembly is not found.
        /// </summary>
        private static Type GetTypeFromPNQualifiedName(VirtualMachine vm, string proxyName)
        {
            /*
             * The visualizer definition uses the format $xxxx_Class+NestedClass to denote an
             * assembly with index xxxx.
             */
            if (proxyName.StartsWith("$"))
            {
                int underline = proxyName.IndexOf("_");
                if (underline < 0)
                {
                    return GetTypeByName(vm, proxyName);
                }

                // The index is the digits between the $ and the first underscore; a non-numeric
                // index makes uint.Parse throw.
                uint idx = uint.Parse(proxyName.Substring(1, underline - 1));
                string assemblyName = GetAssemblyNameFromIndex(vm, idx);
                if(assemblyName == null)
                {
                    return null;
                }

                /*
                 * .NET Native Compilation uses the PE name as the module name.
                 * Strip off the .dll or .exe extension.
                 */
                if (assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || assemblyName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    // Both extensions are four characters, so removing the length of ".dll" also
                    // strips ".exe", turning "App.exe" into "App".
                    assemblyName = assemblyName.Substring(0, assemblyName.Length - ".dll".Length);
                }

                proxyName = proxyName.Substring(underline + 1);

                Assembly mdi = vm.TypeUniverse.ResolveAssembly(new AssemblyName(assemblyName), true);
                if (mdi == null)
                {
                    return null;
                }

                return mdi.GetType(proxyName, false, false);
            }
            else
            {
                return GetTypeByName(vm, proxyName);
            }
        }

        /// <summary>
        /// Tries, in order, built-in element type names, known types, the system assembly's
        /// manifest module, the per-app-domain cache, and finally each natively compiled module of
        /// the current app domain. A name found nowhere throws instead of returning null.
        /// </summary>
        private static Type GetTypeByName(VirtualMachine vm, string name)
        {
            AssemblyResolver assemblyResolver = (AssemblyResolver)vm.TypeUniverse;

            CorElementType cort;
            if (CorTypeMap.TryGetByName(name, out cort))
            {
                return assemblyResolver.GetBuiltInType(cort);
            }

            KnownType knownType;
            if (KnownTypeMap.TryGetByName(name, out knownType))
            {
                return assemblyResolver.GetKnownType(knownType);
            }

            var localType = assemblyResolver.GetSystemAssembly().ManifestModule.GetType(name, false, false);
            if (localType != null)
            {
                return localType;
            }

            // The app domain of the current local context scopes both the cache key and the module
            // search.
            DkmClrAppDomain appDomain = ((VSGlobalContext)assemblyResolver.GlobalContext).GetVSLocalContext().AppDomain;
            // Plain concatenation: app domain id 1 and name "Ns.T" give the key "1Ns.T".
            string lookupString = appDomain.Id + name;
            if (s_typeCache.ContainsKey(lookupString))
            {
                return s_typeCache[lookupString];
            }

            // Brute-force search through the modules of the app domain.
            foreach (DkmClrModuleInstance lmi in appDomain.GetClrModuleInstances())
            {
                DkmClrNcModuleInstance mi = lmi as DkmClrNcModuleInstance;
                if (mi == null)
                {
                    continue;
                }

                // Skip modules that do not have names.
                string assemblyName = mi.Name;
                if (assemblyName == null)
                {
                    continue;
                }

                /*
                 * .NET Native Compilation uses the PE name as the module name.
                 * Strip off the .dll or .exe extension.
                 */
                if (assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || assemblyName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    assemblyName = assemblyName.Substring(0, assemblyName.Length - ".dll".Length);
                }
                // Each module name, minus its extension, is resolved as an assembly name. The
                // first module that defines the type wins and is cached.
                Assembly assembly = vm.TypeUniverse.ResolveAssembly(new AssemblyName(assemblyName), true);
                if (assembly != null)
                {
                    Type type = assembly.GetType(name, false, false);
                    if (type != null)
                    {
                        s_typeCache.Add(lookupString, type);
                        return type;
                    }
                }
            }

            throw new InterpreterExecutionException();
        }

        /// <summary>
        /// Scans every app domain of the runtime instance for a natively compiled module whose
        /// Index equals the given value. Returns that module's name with its extension still on;
        /// the first match wins, and null means none matched.
        /// </summary>
        private static string GetAssemblyNameFromIndex(VirtualMachine vm, uint index)
        {
            AssemblyResolver assemblyResolver = (AssemblyResolver)vm.TypeUniverse;

            foreach (DkmClrAppDomain lappDomain in VSHostUtilities.GetDkmClrRuntimeInstance(assemblyResolver).GetAppDomains())
            {
                DkmClrModuleInstance[] lmis = lappDomain.GetClrModuleInstances();

                foreach (DkmClrModuleInstance lmi in lmis)
                {
                    DkmClrNcModuleInstance mi = lmi as DkmClrNcModuleInstance;
                    if (mi == null)
                    {
                        continue;
                    }

                    if (index == mi.Index)
                    {
                        return mi.Name;
                    }
                }
            }

            return null;
        }
    }
}
