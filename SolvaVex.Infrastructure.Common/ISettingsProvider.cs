/*
 * Exposes settings as objects indexed by property name, plus a Save operation.
 */
namespace SolvaVex.Infrastructure.Common
{
    public interface ISettingsProvider
    {
        object this[string propertyName] { get; set; }
        void Save();
    }
}
