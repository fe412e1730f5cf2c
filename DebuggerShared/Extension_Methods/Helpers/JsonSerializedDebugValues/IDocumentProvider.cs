/*
 * Contract that turns any object into a Lucene.Net Document.
 */
using Lucene.Net.Documents;

namespace DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues
{
    public interface IDocumentProvider
    {
        Document CreateDocument(object obj);
    }
}
