/*
 * Contract for a factory that returns an ILanguageService instance.
 */
namespace SolvaVex.Infrastructure.Common.Services
{
    public interface ILanguageServiceFactory
    {
        ILanguageService GetOrCreate();
    }
}
