/*
 * Adapts ISettingsProvider to ElviRioSettings.Default: the indexer reads and writes settings by
 * property name, and Save persists them.
 */
namespace DebuggerShared
{
    using SolvaVex.Infrastructure.Common;

    internal class SolvaVexSettingsProvider : ISettingsProvider
    {
        public object this[string propertyName]
        {
            get { return ElviRioSettings.Default[propertyName]; }
            set { ElviRioSettings.Default[propertyName] = value; }
        }
        public void Save()
        {
            ElviRioSettings.Default.Save();
        }
    }
}
