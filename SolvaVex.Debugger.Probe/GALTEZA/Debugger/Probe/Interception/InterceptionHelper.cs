/*
 * Loads a generated query assembly from a file and points its static interceptor manager field at
 * a new DynamicInterceptorManager. It then finds the type named <>x and its static method <>m0,
 * closing each with the given generic arguments when they are open definitions. <>m0 is called
 * with no arguments and returns a delegate, which is invoked with the caller's values, and its
 * result is returned. An AssemblyResolve handler is attached for the whole call and removed in
 * finally.
 */
namespace GALTEZA.Debugger.Probe.Interception
{
    using GALTEZA.Debugger.Probe.StaticProxy.Interceptor;
    using System;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Injected into the target app to perform the actual interception.
    /// </summary>
    public class InterceptionHelper
    {
        /// <summary>
        /// Dynamically loads the Assembly file in the <paramref name="assemblyPath"/> &amp; invokes the inspection method ("InspectionQuery")
        /// found in the <c>&lt;Module&gt;</c>s type.
        /// </summary>
        /// <param name="assemblyPath">The assembly path.</param>
        /// <param name="arguments">The invocation arguments.</param>
        /// <param name="typeGenericArguments">The types of the generic arguments of the type containing the method to invoke.</param>
        /// <param name="methodGenericArguments">The types of the generic arguments of the method to invoke.</param>
        /// <returns></returns>
        public static object CallInspectionQueryMethod(string assemblyPath, object[] arguments, Type[] typeGenericArguments, Type[] methodGenericArguments)
        {
            // The handler is added before loading so that references of the loaded assembly can be
            // resolved. The finally block removes it even when a later step throws.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
            try
            {
                // LoadFile loads from this exact path without probing, so the file's references
                // are found through the AssemblyResolve handler.
                var assembly = Assembly.LoadFile(assemblyPath);

                // The IDynamicInterceptorManager isn't null when running the instrumented assembly from Visual Studio, so set it
                // to our controlled manager.
                var interceptorManager = new DynamicInterceptorManager(new SolvaVexInterceptorCollection());
                SetIDynamicInterceptorManagerField(assembly, interceptorManager);

                // Because the project was instrumented for generic support, we have a type called "<>x".
                // So we need to retrieve it via reflection & closed it with the correct 
                // generic type arguments via MakeGenericType.  
                var moduleType = assembly.GetTypes().Single(t => t.Name == "<>x");
                // A non-generic type is used as is, and typeGenericArguments is then ignored.
                if (moduleType.IsGenericTypeDefinition)
                {
                    if (typeGenericArguments == null) throw new ArgumentException("typeGenericArguments");
                    moduleType = moduleType.MakeGenericType(typeGenericArguments.ToArray());
                }

                // After retrieveing the type we also need to retrieve its method, once again doing the reflection song & dance
                // to get it closed under the correct method generic type args.
                MethodInfo method = moduleType.GetMethod("<>m0", BindingFlags.NonPublic | BindingFlags.Static);
                if (method.IsGenericMethodDefinition)
                {
                    // For example, a method declared with two type parameters needs exactly two
                    // types here; otherwise ArgumentException is thrown before MakeGenericMethod
                    // is tried.
                    if (methodGenericArguments == null || methodGenericArguments.Length != method.GetGenericArguments().Length) throw new ArgumentException("methodGenericArguments");
                    method = method.MakeGenericMethod(methodGenericArguments);
                }

                // We didn't write the module method - it returns to us a delegate - so before calling it we have to examine
                // it's signature to make sure we pass in the right amount of parameters.
                var queryDelegate = (Delegate)method.Invoke(null, null);
                // A delegate without parameters is invoked with no values, and any supplied
                // arguments are ignored; otherwise at least one value is required.
                if (queryDelegate.Method.GetParameters().Length == 0)
                    return queryDelegate.DynamicInvoke(null);
                if (arguments.Length == 0)
                    throw new ArgumentException("arguments");
                // DynamicInvoke wraps exceptions thrown by the query in TargetInvocationException.
                return queryDelegate.DynamicInvoke(arguments);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomainAssemblyResolve;
            }
        }

        /// <summary>
        /// Resolves the Solvavex assembly.
        /// </summary>
        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only names starting with SolvaVex.Debugger.Probe are loaded, by the full requested
            // name. The handler removes itself first so the nested Assembly.Load cannot re-enter
            // it. Any other name returns null so that other resolvers or the default failure
            // apply.
            if (args.Name.StartsWith("SolvaVex.Debugger.Probe"))
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomainAssemblyResolve;
                return Assembly.Load(args.Name);
            }

            return null;
        }

        /// <summary>
        /// Finds the special <c>InterceptorManagerProvider.InterceptorManager</c> static field in the 
        /// instrumented assembly and sets it to be our specialized interception manager.
        /// </summary>
        private static void SetIDynamicInterceptorManagerField(Assembly assembly, DynamicInterceptorManager solvavexInterceptorManager)
        {
            var type = assembly.GetType("InterceptorManagerProvider");
            // GetType returns null when the type is absent, so the type must exist. Only a missing
            // public static InterceptorManager field is tolerated, through the null-conditional
            // SetValue, which passes no instance because the field is static.
            var fieldInfo = type.GetField("InterceptorManager", BindingFlags.Static | BindingFlags.Public);
            fieldInfo?.SetValue(null, solvavexInterceptorManager);
        }
    }
}
