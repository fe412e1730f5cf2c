/*
 * Turns debugger values into fully loaded object graphs by serializing them in the debugged
 * process and reading them back, and caches the results by request.
 * FetchObjectGraphViaSerialization sorts each input into pass-through, cached or to-fetch, then
 * sends all fetches in one batch through Serialize, which fills the cache on success. An optional
 * Lucene indexer is handed to the serialization engine for search indexing. ClearCache drops every
 * cached graph.
 */
using System.Collections.Generic;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    public class FastObjectFetcher
    {
        private readonly SemanticPosition _semanticPosition;
        /// <summary>
        /// A hit needs a request equal to an earlier one under SerializeValueRequest's own
        /// equality; the depth is part of each request.
        /// </summary>
        private readonly Dictionary<SerializeValueRequest, DebugValue> _cachedValues = new Dictionary<SerializeValueRequest, DebugValue>();

        public FastObjectFetcher(SemanticPosition semanticPosition)
        {
            _semanticPosition = semanticPosition;
        }


        /// <summary>
        /// Returns false only when the engine fails, and results then keep whatever was added
        /// before the failure. Output order can differ from input: for inputs [A to fetch, B
        /// cached], B is added first and A after the batch, giving [B, A].
        /// </summary>
        public bool FetchObjectGraphViaSerialization(IEnumerable<IDataValue> originalValues, int objectGraphDepth, out List<IDataValue> results,
                LuceneIndexer indexer = null, bool serializeOnlyFeildsAndProps = false)
        {
            results = new List<IDataValue>();
            var valuesToRetrieve = new List<SerializeValueRequest>();
            foreach (var value in originalValues)
            {

                var debugValue = value as DebugValue;

                // Values that are not DebugValue cannot be serialized, so they are passed through
                // unchanged.
                if (debugValue == null)
                {
                    results.Add(value);
                    continue;
                }

                var serRequest = new SerializeValueRequest(
                    hirarchyOfNameAndTypes: DebugCollectionProxyNameConverter.GetProxtWithCastedCollection(DebugCollectionProxyNameConverter.GetHirarchyOfNameAndTypeInValue(debugValue)),
                    name: debugValue.InternalName,
                    depth: objectGraphDepth,
                    displaName: debugValue.DisplayName);


                // A stale value without lazy-loaded members is kept as it is.
                if (debugValue.IsStale)
                {
                    if (debugValue.HasLazyLoadMembers)
                    {
                        // Serializes this value alone and then goes on with the remaining inputs;
                        // because fields-only is false, the result is cached.
                        if (!Serialize(new List<SerializeValueRequest> { serRequest }, results, indexer, false))
                        {
                            return false;
                        }
                        continue;
                    }
                    results.Add(debugValue);
                    continue;
                }

                DebugValue serializedValue;
                if (_cachedValues.TryGetValue(serRequest, out serializedValue))
                {
                    results.Add(serializedValue);
                    continue;
                }


                valuesToRetrieve.Add(serRequest);
            }

            return Serialize(valuesToRetrieve, results, indexer, serializeOnlyFeildsAndProps);
        }

        /// <summary>
        /// Uses a fixed depth of 3; the result goes only to the indexer and is neither returned nor
        /// cached.
        /// </summary>
        public void IndexObjectFeildsAndAutoProps(DebugValue originalValue, LuceneIndexer indexer, int timeout, bool serializeOnlyFeildsAndProps)
        {
            var serRequest = new SerializeValueRequest(
                   hirarchyOfNameAndTypes: DebugCollectionProxyNameConverter.GetProxtWithCastedCollection(DebugCollectionProxyNameConverter.GetHirarchyOfNameAndTypeInValue(originalValue)),
                   name: originalValue.InternalName,
                   depth: 3,
                   displaName: originalValue.DisplayName);

            var jsonSerializationEngine = new JsonSerializationEngine(_semanticPosition);
            jsonSerializationEngine.SerializeAndDeserializeForLameSearch(serRequest, indexer, timeout, serializeOnlyFeildsAndProps);
        }

        #region Serialization methods

        private bool Serialize(List<SerializeValueRequest> requests, List<IDataValue> results, LuceneIndexer indexer = null, bool serializeOnlyFeildsAndProps = false)
        {
            // An empty batch counts as success without creating an engine.
            if (requests.IsEmpty())
            {
                return true;
            }


            var engine = new JsonSerializationEngine(_semanticPosition);
            var success = false;
            if (engine.SerializeAndDeserialize(requests, out var debugValues, indexer, serializeOnlyFeildsAndProps))
            {
                // requests[i] keys debugValues[i], so the engine must return one value per request
                // in the same order.
                for (var i = 0; i < debugValues.Count; i++)
                {
                    results.Add(debugValues[i]);
                    // Fields-and-properties-only graphs are not cached, so a later full fetch of
                    // the same request never receives a partial graph.
                    if (!serializeOnlyFeildsAndProps)
                    {
                        _cachedValues[requests[i]] = debugValues[i];
                    }
                }

                success = true;
            }

            return success;
        }

        public bool CanSerializeFromCurrentProcess()
        {
            return DebuggerShimLoader.CanLoadShim();
        }

        #endregion


        internal void ClearCache()
        {
            _cachedValues.Clear();
        }
    }
}
