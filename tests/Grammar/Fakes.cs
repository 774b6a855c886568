/*
 * Test doubles for the grammar and spelling tests. UiThread is a synchronization context with one
 * background thread that runs posted callbacks in the order they arrive, and Send blocks its
 * caller until its callback has run there. ScriptedGrammarService answers each status poll with
 * the next state from a script given at construction. ScriptedSpellingService answers every poll
 * with whatever pair the test last assigned to Status. Both services count their status calls so a
 * test can see that polling took place.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Online.Services;
using Shared;

namespace Tests.GrammarTests
{
    /// <summary>
    /// The program's main thread: one thread that runs what is posted or sent to its synchronization context, as the
    /// GUI's run loop does for GrammarController (which sends its results back to the context it was started on).
    /// </summary>
    sealed class UiThread : SynchronizationContext, IDisposable
    {
        /// <summary>
        /// Callbacks and their states wait here in arrival order until the loop thread takes them
        /// one at a time.
        /// </summary>
        private readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread _thread;

        public UiThread()
        {
            // The thread is a background thread, so a loop still waiting for work does not keep
            // the test process alive.
            _thread = new Thread(() =>
            {
                // The context is set on the loop thread itself. Code run there that captures
                // SynchronizationContext.Current gets this instance, so its later posts come back
                // to this same thread.
                SetSynchronizationContext(this);
                // This blocks while the queue is empty. It ends only after CompleteAdding has been
                // called and every item already queued has run.
                foreach (var (callback, state) in _queue.GetConsumingEnumerable())
                {
                    callback(state);
                }
            }) { IsBackground = true };
            _thread.Start();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // A Send from the loop thread runs the callback inline. If it posted and waited
            // instead, it would block the only thread that could run the posted item, and it would
            // wait forever.
            if (Thread.CurrentThread == _thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { d(s); done.Set(); }, state);
                done.Wait();
            }
        }

        public void Run(Action action)
        {
            Post(_ => action(), null);
        }

        public void Dispose()
        {
            // This only stops new work; the loop drains what is queued and then exits, and the
            // thread is not joined. After this, Post throws InvalidOperationException, as
            // BlockingCollection.Add does once adding is complete.
            _queue.CompleteAdding();
        }
    }

    /// <summary>
    /// A grammar service that answers from a script: the request ProcessText gives, then one status per poll
    /// (null for a failed call), and an empty analysis.
    /// </summary>
    class ScriptedGrammarService : IGrammarService
    {
        /// <summary>
        /// Polls consume the states in constructor order. Once the queue is empty, TryDequeue
        /// leaves the value null, so every later poll reports a failed call.
        /// </summary>
        private readonly ConcurrentQueue<AnalysisRequestState?> _states;

        public ScriptedGrammarService(ErrorTypes processError, params AnalysisRequestState?[] states)
        {
            ProcessError = processError;
            _states = new ConcurrentQueue<AnalysisRequestState?>(states);
        }

        public ErrorTypes ProcessError { get; }

        /// <summary>
        /// StatusCalls is a field, not a property, because Interlocked.Increment needs it by ref.
        /// It counts every poll, including those made after the script has run out.
        /// </summary>
        public int StatusCalls;

        public Task<(ErrorTypes errorType, List<Language> result)> GetGrammarLanguages()
        {
            return Task.FromResult((ErrorTypes.None, new List<Language>()));
        }

        public Task<(ErrorTypes errorType, IAnalysisRequest analysisRequest)> ProcessText(string text, string languageCode, AnalysisModes analysisMode)
        {
            // With ErrorTypes.None the caller gets request "1" in the Queued state. With any other
            // error it gets a Failed request with no identifier, returned together with that
            // error.
            IAnalysisRequest request = ProcessError == ErrorTypes.None
                ? new AnalysisRequest { Identifier = "1", State = AnalysisRequestState.Queued }
                : new AnalysisRequest { State = AnalysisRequestState.Failed };
            return Task.FromResult((ProcessError, request));
        }

        public Task<(ErrorTypes errorType, IAnalysisRequest analysisRequest)> GetRequestStatus(string id)
        {
            Interlocked.Increment(ref StatusCalls);
            // For example, a service built with (Queued, null) answers the first poll with None
            // and a Queued request, the second with Exception and a null request, and the third
            // the same way because the queue is now empty.
            _states.TryDequeue(out var state);
            // The identifier passed in is echoed back as the request's Identifier.
            return Task.FromResult(state == null
                ? (ErrorTypes.Exception, (IAnalysisRequest)null)
                : (ErrorTypes.None, (IAnalysisRequest)new AnalysisRequest { Identifier = id, State = state.Value }));
        }

        public Task<(ErrorTypes errorType, List<AnalysisResult> results)> GetResult(string id)
        {
            return Task.FromResult((ErrorTypes.None, new List<AnalysisResult>()));
        }
    }

    /// <summary>
    /// A spelling service whose requests stay queued until the test sets the status calls' answer.
    /// </summary>
    class ScriptedSpellingService : ISpellingService
    {
        /// <summary>
        /// Incremented on each status poll so the test can check that polling happened.
        /// </summary>
        public volatile int StatusCalls;

        /// <summary>
        /// The default is Ok with a Queued request, so a poller keeps waiting until the test
        /// assigns another pair. Every poll returns the pair currently stored, and its request is
        /// the same object each time until Status is reassigned.
        /// </summary>
        public (ErrorTypes, IAnalysisRequest) Status { get; set; } = (ErrorTypes.Ok, new AnalysisRequest { Identifier = "1", State = AnalysisRequestState.Queued });

        public Task<(ErrorTypes error, IAnalysisRequest status)> ProcessTextForSpellingErrors(string text, string languageCode)
        {
            // Starting always succeeds with a Requesting request "1", whatever text and language
            // are given.
            return Task.FromResult((ErrorTypes.Ok, (IAnalysisRequest)new AnalysisRequest { Identifier = "1", State = AnalysisRequestState.Requesting }));
        }

        public Task<(ErrorTypes error, IAnalysisRequest status)> GetRequestStatus(string id)
        {
            StatusCalls++;
            return Task.FromResult(Status);
        }

        public Task<(ErrorTypes error, List<AnalysisResult> status)> GetSpellingErrorsResult(string id)
        {
            return Task.FromResult((ErrorTypes.Ok, new List<AnalysisResult>()));
        }

        /// <summary>
        /// This method and the two below throw NotSupportedException on any call, so a test that
        /// reaches them fails instead of receiving an answer.
        /// </summary>
        public Task<(ErrorTypes error, IAnalysisRequest status)> SpellingSuggestions(string word, string languageCode)
        {
            throw new NotSupportedException();
        }

        public Task<(ErrorTypes error, SpellingSuggestionsResult status)> GetSpellingSuggestionsResult(string id)
        {
            throw new NotSupportedException();
        }

        public Task<(ErrorTypes error, List<Language> status)> GetLanguages()
        {
            throw new NotSupportedException();
        }
    }
}
