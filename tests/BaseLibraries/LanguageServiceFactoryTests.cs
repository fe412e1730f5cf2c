/*
 * Checks which version-specific language service factory LanguageServiceFactory uses. The static
 * constructor sets the running version to 15.0, through a fake service provider whose DTE is a
 * remoting proxy that can answer only Version. Each test composes the real factory with a chosen
 * set of test factories through MEF, then compares the service it returns, by reference, against
 * each factory's static instance. The composed set decides the result: with no factory for version
 * 15, the lowest version wins.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace Tests.BaseLibraries
{
    /// <summary>
    /// The language service is taken from the version-specific factory that MEF finds for the
    /// Visual Studio version the add-on runs in (here 15.0, read from the DTE).
    /// </summary>
    public class LanguageServiceFactoryTests
    {
        /// <summary>
        /// Runs once, before the first test, and initializes the version service for the whole
        /// process.
        /// </summary>
        static LanguageServiceFactoryTests()
        {
            VisualStudioVersionService.Initialize(new IdeServices("15.0"));
        }

        [Fact]
        public void TheFactoryOfTheRunningVersionIsChosen()
        {
            var factory = Compose(typeof(Vs14Factory), typeof(Vs15Factory), typeof(Vs16Factory));

            // With factories for 14, 15 and 16, the one matching 15.0 is chosen.
            Assert.Same(Vs15Factory.Service, factory.GetOrCreate());
        }

        [Fact]
        public void WithoutAFactoryForTheRunningVersionTheLowestVersionIsChosen()
        {
            var factory = Compose(typeof(Vs16Factory), typeof(Vs14Factory));

            // With no factory for 15, version 14 is chosen over 16.
            Assert.Same(Vs14Factory.Service, factory.GetOrCreate());
        }

        private static ILanguageServiceFactory Compose(params Type[] factories)
        {
            // The real factory and the test factories share one container, so its imports see only
            // the factories passed in.
            var catalog = new AggregateCatalog(new TypeCatalog(typeof(LanguageServiceFactory)), new TypeCatalog(factories));
            return new CompositionContainer(catalog).GetExportedValue<ILanguageServiceFactory>();
        }

        private class LanguageService : ILanguageService
        {
        }

        [Export(typeof(ILanguageServiceVersionSpecificFactory))]
        public class Vs14Factory : ILanguageServiceVersionSpecificFactory
        {
            /// <summary>
            /// Each factory type has its own static instance, so Assert.Same shows which factory
            /// served the result.
            /// </summary>
            public static readonly ILanguageService Service = new LanguageService();
            public Version Version => new Version(14, 0);
            public ILanguageService GetOrCreate() => Service;
        }

        [Export(typeof(ILanguageServiceVersionSpecificFactory))]
        public class Vs15Factory : ILanguageServiceVersionSpecificFactory
        {
            public static readonly ILanguageService Service = new LanguageService();
            public Version Version => new Version(15, 0);
            public ILanguageService GetOrCreate() => Service;
        }

        [Export(typeof(ILanguageServiceVersionSpecificFactory))]
        public class Vs16Factory : ILanguageServiceVersionSpecificFactory
        {
            public static readonly ILanguageService Service = new LanguageService();
            public Version Version => new Version(16, 0);
            public ILanguageService GetOrCreate() => Service;
        }

        /// <summary>
        /// The IDE's service provider, offering a DTE that knows only its version.
        /// </summary>
        private class IdeServices : IServiceProvider
        {
            private readonly object _dte;

            public IdeServices(string version)
            {
                _dte = new DteProxy(version).GetTransparentProxy();
            }

            /// <summary>
            /// Only SDTE returns the proxy; any other service type gets null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(SDTE) ? _dte : null;
        }

        private class DteProxy : RealProxy, IRemotingTypeInfo
        {
            private readonly string _version;

            /// <summary>
            /// The proxy presents itself as DTE2.
            /// </summary>
            public DteProxy(string version) : base(typeof(DTE2))
            {
                _version = version;
            }

            public string TypeName { get; set; }

            /// <summary>
            /// The proxy may be cast only to DTE2.
            /// </summary>
            public bool CanCastTo(Type fromType, object o) => fromType == typeof(DTE2);

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Any member other than the Version getter throws, and the exception names that
                // member.
                if (call.MethodName != "get_Version")
                {
                    throw new NotSupportedException(call.MethodName);
                }
                // The version string is the return value, with no out arguments.
                return new ReturnMessage(_version, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
