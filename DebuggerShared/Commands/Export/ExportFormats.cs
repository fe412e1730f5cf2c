/*
 * Lists the export formats: Xml, Json, CSharp and Excel.
 */
namespace DebuggerShared.Commands.Export
{
    public enum ExportFormats
    {
        Xml,
        Json,
        CSharp,
        Excel,
    }
}
