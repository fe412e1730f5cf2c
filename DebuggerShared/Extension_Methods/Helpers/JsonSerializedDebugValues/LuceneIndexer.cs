/*
 * Adds documents to a Lucene index in the background and reports progress. Initialize opens the
 * shared IndexWriter and builds a dataflow block whose workers turn posted objects into documents
 * with a per-thread provider. Callers post with IndexDataInBackground; EndIndexing then completes
 * the block, polls the queue every 250 ms for progress and awaits completion. Close and Reset stop
 * or restart the pipeline, and CancelIndexingPendingTasks cancels the block's token once no
 * EndIndexing wait is running. The writer returned by GetWriter is the one LuceneSearcher reads
 * from.
 */
using System;
using System.Threading;
using System.Threading.Tasks.Dataflow;
using DebuggerShared.Services.ErrorNotification;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues
{
    public class LuceneIndexer
    {
        private Analyzer _analyzer;
        private ActionBlock<object> _indexActionBlock;
        /// <summary>
        /// Starts signaled; EndIndexing resets it while awaiting completion, and
        /// CancelIndexingPendingTasks blocks on it until that wait ends.
        /// </summary>
        private ManualResetEvent _waitingForCompletionInProgress = new ManualResetEvent(true);
        private ThreadLocal<IDocumentProvider> _documentProvider;
        private Timer _checkProgressTimer;
        private double _overalDocs;
        private double _indexProgressValue { get; set; }

        public double IndexProgressValue
        {
            get => _indexProgressValue;
            // The event fires only when the value changes, so repeated timer ticks with the same
            // queue length stay silent.
            set
            {
                if (value != _indexProgressValue)
                {
                    _indexProgressValue = value;
                    IndexProgressValueChanged?.Invoke(value);
                }
            }
        }

        public bool IsClosed { get; set; }
        private IndexWriter _writer;
        public bool IsInIndexingProgress;

        private Directory _directory;
        private CancellationTokenSource _cancellationTokenSource;
        private int _totalIndexingJobs;
        public event Action<double> IndexProgressValueChanged;

        public LuceneIndexer(Directory directory, Analyzer analyzer)
        {
            _analyzer = analyzer;
            _directory = directory;
        }

        public void Initialize()
        {
            GetWriter();
            // One document provider per worker thread, so parallel workers never share an
            // instance.
            _documentProvider = new ThreadLocal<IDocumentProvider>(() => new JsonDebugPropertyDocumentProvider());
            _cancellationTokenSource = new CancellationTokenSource();
            // Workers use half the logical processors, never fewer than one: 8 gives 4, and 1
            // gives max(1, 0) = 1.
            _indexActionBlock = new ActionBlock<object>(IndexDataInternal,
                new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount / 2), CancellationToken = _cancellationTokenSource.Token});
            // Created without a schedule; it only ticks after EndIndexing calls Change.
            _checkProgressTimer = new Timer(ProgressChanged);
            _totalIndexingJobs = 0;
        }

        public IndexWriter GetWriter()
        {
            if (_writer == null)
                _writer = new IndexWriter(_directory,
                    new IndexWriterConfig(LuceneVersion.LUCENE_48, _analyzer));
            return _writer;
        }

        private void ProgressChanged(object state)
        {
            var tasksLefetCount = _indexActionBlock.InputCount;
            // Percent done from the items still queued: with 200 jobs posted and 50 waiting, 100 -
            // 50/200*100 = 75.
            IndexProgressValue = 100 - (double) tasksLefetCount / _totalIndexingJobs * 100;
        }

        public void Cancel()
        {
            IsInIndexingProgress = false;
            DisposeOfCheckProgressTimer();
        }

        private void IndexDataInternal(object obj)
        {
            try
            {
                // Once Close has started, remaining queued items are dropped instead of being
                // written.
                if (IsClosed)
                {
                    Cancel();
                    return;
                }

                var document = _documentProvider.Value.CreateDocument(obj);

                if (document != null)
                {
                    _overalDocs++;
                    GetWriter().AddDocument(document);
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
            }
        }

        public void IndexDataInBackground<T>(T obj)
        {
            _totalIndexingJobs++;
            _indexActionBlock.Post(obj);
        }

        public async void EndIndexing()
        {
            if (IsClosed)
                return;
            if (_checkProgressTimer == null)
                return;
            _indexActionBlock.Complete();
            IsInIndexingProgress = true;
            _checkProgressTimer.Change(0, 250);
            try
            {
                _waitingForCompletionInProgress.Reset();
                // When the token is already cancelled, the wait is skipped and progress tracking
                // ends at once.
                if (!_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    await _indexActionBlock.Completion.ConfigureAwait(true);
                }
            }
            finally
            {
                _waitingForCompletionInProgress.Set();
            }

            IsInIndexingProgress = false;
            DisposeOfCheckProgressTimer();
        }

        private void DisposeOfCheckProgressTimer()
        {
            _checkProgressTimer?.Dispose();
            _checkProgressTimer = null;
        }

        public void Close()
        {
            IsClosed = true;
            _indexActionBlock?.Complete();
            // Waits for the queue to drain, with each item now dropped because IsClosed is set,
            // unless the token was cancelled; it then disposes the writer, and a later GetWriter
            // call would open a new one.
            if (!_cancellationTokenSource.Token.IsCancellationRequested)
                _indexActionBlock?.Completion.Wait();
            _writer?.Dispose();
            _writer = null;
        }

        internal void CancelIndexingPendingTasks()
        {
            _waitingForCompletionInProgress.WaitOne();
            _cancellationTokenSource.Cancel();
        }

        internal void Reset()
        {
            // Deletes every indexed document, then rebuilds the block, token source and timer
            // through Initialize.
            _writer.DeleteAll();
            DisposeOfCheckProgressTimer();
            _cancellationTokenSource?.Dispose();
            Initialize();
        }
    }
}
