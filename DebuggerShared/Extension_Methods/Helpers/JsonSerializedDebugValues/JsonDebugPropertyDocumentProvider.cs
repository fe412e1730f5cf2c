/*
 * Turns a JsonDebugProperty into a Lucene document with Content and Location text fields. One
 * Document and its two Field objects are created once and refilled on every CreateDocument call.
 * Each result is therefore the same instance, and its contents hold only until the next call.
 */
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using System;
using System.Collections.Concurrent;

namespace DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues
{
    public class JsonDebugPropertyDocumentProvider : IDocumentProvider
    {
        readonly Document _document;
        readonly Field _contentField;
        readonly Field _locationField;
        /// <summary>
        /// Joins name and value in the content; name Count with value "\"3\"" gives "Count -|- 3"
        /// once the quotes are trimmed.
        /// </summary>
        public const string Separator = " -|- ";

        public JsonDebugPropertyDocumentProvider()
        {
            _document = new Document();
            _contentField = CreateField("Content", string.Empty);
            _locationField = CreateField("Location", string.Empty);
            _document.Add(_contentField);
            _document.Add(_locationField);
        }

        /// <summary>
        /// Anonymous-type properties give null and no document. Collection entries index only the
        /// value, without the index name. A null location is stored as an empty string. Any
        /// argument that is not a JsonDebugProperty fails the cast.
        /// </summary>
        public Document CreateDocument(object obj)
        {
            var jsonDebugProperty = (JsonDebugProperty)obj;
            if (jsonDebugProperty.Type.IsAnonymousType())
            {
                return null;
            }

            var document = DebuggerNameAndValueStringParser.IsCollectionIndex(jsonDebugProperty.DisplayName)
                               ? jsonDebugProperty.Value.Trim('"')
                               : jsonDebugProperty.DisplayName + Separator + jsonDebugProperty.Value.Trim('"');
            var location = jsonDebugProperty.Location ?? string.Empty;

            _contentField.SetStringValue(document);
            _locationField.SetStringValue(location);
            return _document;
        }

        /// <summary>
        /// TextField is tokenized for search, and Store.YES keeps the original text readable from
        /// hits.
        /// </summary>
        private Field CreateField(string fieldName, string value)
        {
            return new TextField(fieldName, value, Field.Store.YES);
        }
    }
}
