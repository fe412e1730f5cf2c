/*
 * Exported as a shared MEF part that lazily creates and then reuses a single VS15 language
 * service.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.VisualStudio15
{
    [Export(typeof(ILanguageServiceVersionSpecificFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class LanguageServiceVersionFactoryVS15 : ILanguageServiceVersionSpecificFactory
    {
        private ILanguageService _service;
        public System.Version Version => System.Version.Parse("15.0");

        public ILanguageService GetOrCreate()
        {
            // The service is created on first call; later calls return the same instance.
            return _service ?? (_service = new LanguageServiceVersionSpecificVS15());
        }
    }
}
