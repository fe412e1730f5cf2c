/*
 * Language-service factory that also exposes a Version to its callers.
 */
namespace SolvaVex.Infrastructure.Common.Services
{
    using System;

    public interface ILanguageServiceVersionSpecificFactory : ILanguageServiceFactory
    {
        Version Version { get; }
    }
}
