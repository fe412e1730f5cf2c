using EnvDTE;
using DebuggerShared.Helpers.Caching;
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer
{
    public partial class AbstractSyntaxTreeCache
    {
        /// <summary>
        /// How many parsed files are kept; the least recently used one is dropped first.
        /// </summary>
        private const int ParseCacheCapacity = 50;

        /// <summary>
        /// Creates the cache and subscribes to the events that make it stale: a buffer connected to a
        /// document drops that file's tree, and a build start drops everything (the preprocessor flags
        /// may have changed). The parse methods refuse to run before this.
        /// </summary>
        public void Start()
        {
            _parseCache = new LRUCache<string, CodeSyntaxTreeData>(ParseCacheCapacity);
            _bufferChangedListener.BufferConnectedToDocument += OnBufferConnectedToDocument;
            // The BuildEvents object is kept in a field: a COM event source that is collected stops
            // raising its events.
            _buildEvents = VisualStudioServices.Dte.Events.BuildEvents;
            _buildEvents.OnBuildBegin += BuildEventsOnOnBuildBegin;
            _started = true;
        }
    }
}
