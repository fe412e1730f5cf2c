namespace SolvaVex.Infrastructure.Common.Services
{
    /// <summary>
    /// Marks the language service a version-specific factory creates.
    /// </summary>
    public interface ILanguageService
    {
    }
}
