/*
 * The export metadata FeatureExportAttribute publishes: whether the part is the lite version's.
 */
namespace DebuggerShared.Services
{
    public interface IFeatureMetaData
    {
        bool LiteVersion { get; }
    }
}
