/*
 * Holds a process-wide service provider and resolves IDE services through it, caching each
 * resolved object by its request type. Initialize must run before any lookup, the Dte property or
 * the version read, since all of them go through GetService. The IDE version is parsed once from
 * the DTE and then kept.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;

namespace SolvaVex.Infrastructure.Common.Services
{
    public class VisualStudioVersionService
    {
        private static readonly Dictionary<Type, object> _serviceCache = new Dictionary<Type, object>();
        private static IServiceProvider _serviceProvider;

        public static void Initialize(IServiceProvider package)
        {
            if (package == null) throw new ArgumentNullException("package");
            _serviceProvider = package;
        }

        public static TReturnType GetService<TRequestType, TReturnType>() where TReturnType : class
        {
            if (_serviceProvider == null)
            {
                throw new InvalidOperationException("Initialize must be called before 'GetService' is used: _serviceProvider is null");
            }

            var type = typeof(TRequestType);

            // Only non-null results are cached, so a failed lookup is tried again on the next
            // call.
            if (!_serviceCache.ContainsKey(type))
            {
                var serviceObject = _serviceProvider.GetService(type);

                if (serviceObject == null)
                {
                    throw new ExternalException("Received null when getting a service for: " + type);
                }

                _serviceCache[type] = serviceObject;
            }

            // The cached object stays even when this cast fails, so the same request type with a
            // different return type reaches the same object.
            var result = _serviceCache[type] as TReturnType;

            if (result == null)
            {
                throw new InvalidOperationException("Invalid object type found in the service cache for type: " + type);
            }

            return result;
        }

        public static TServiceType GetService<TServiceType>() where TServiceType : class
        {
            return GetService<TServiceType, TServiceType>();
        }

        [Export]
        public static DTE2 Dte
        {
            // Requested under SDTE but cast to DTE2.
            get { return GetService<SDTE, DTE2>(); }
        }

        /// <summary>
        /// Built from the DTE's version string on first read, e.g. "15.0" gives major 15. An
        /// exception thrown then is cached by Lazy and rethrown on later reads.
        /// </summary>
        private static readonly Lazy<Version> _vsVersion = new Lazy<Version>(() => new Version(Dte.Version));
        public static Version VisualStudioVersion
        {
            get { return _vsVersion.Value; }
        }

    }
}
