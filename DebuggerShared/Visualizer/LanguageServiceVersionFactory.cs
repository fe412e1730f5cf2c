/*
 * Shared MEF part exported as the language service factory for version 14.0; GetOrCreate builds
 * one LanguageServiceVersionSpecificPreVS15 on first call and returns that same instance
 * afterwards.
 */
using System.ComponentModel.Composition;
using SolvaVex.Infrastructure.Common.Services;
using System;
namespace DebuggerShared.Visualizer {
    [Export( typeof(ILanguageServiceVersionSpecificFactory) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class LanguageServiceVersionFactory : ILanguageServiceVersionSpecificFactory {
        private ILanguageService _service;

        public Version Version {
            // A new Version object is parsed on each read; instances with equal numbers compare
            // equal.
            get { return Version.Parse( "14.0" ); }
        }

        public ILanguageService GetOrCreate() {
            return _service ?? (_service = new LanguageServiceVersionSpecificPreVS15());
        }
    }
}
