/*
 * Picks one version-specific language service factory from all the exported ones and passes
 * GetOrCreate calls on to it. The choice is made once, in the constructor of this shared MEF part.
 * It compares each candidate's major version with the running IDE's, so VisualStudioVersionService
 * must be initialized before this part is composed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SolvaVex.Infrastructure.Common.Services
{
    [Export(typeof(ILanguageServiceFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LanguageServiceFactory : ILanguageServiceFactory
    {
        #region methods

        [ImportingConstructor]
        private LanguageServiceFactory([ImportMany] IEnumerable<ILanguageServiceVersionSpecificFactory> services)
        {
            try
            {
                ILanguageServiceVersionSpecificFactory potentialFactory = null;
                // The first candidate whose major version equals the IDE's wins and ends the loop.
                // Until then the lowest major version seen is kept, e.g. IDE 15 with candidates 16
                // and 14 picks 14.
                foreach (var service in services)
                {
                    if (service.Version.Major == VisualStudioVersionService.VisualStudioVersion.Major)
                    {
                        _factory = service;
                        break;
                    }

                    if ((potentialFactory == null) || ((potentialFactory.Version.Major > service.Version.Major)))
                    {
                        potentialFactory = service;
                    }
                }

                // If no factories were exported, _factory stays null here.
                if (_factory == null)
                {
                    _factory = potentialFactory;
                }
            }
            catch (Exception)
            {
                //Give up for now.
                if (Process.GetCurrentProcess().ProcessName.Equals("devenv", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The failure is rethrown only inside the devenv process; anywhere else
                    // construction completes with _factory left as it was.
                    throw;
                }
            }
        }

        #endregion

        #region Data Memebers

        private readonly ILanguageServiceVersionSpecificFactory _factory;
        #endregion

        #region Properties

        public Version Version { get { return null; } }

        #endregion


        #region Implemantation of ILanguageServiceFactory

        public ILanguageService GetOrCreate()
        {
            return _factory.GetOrCreate();
        }

        #endregion
    }

}
