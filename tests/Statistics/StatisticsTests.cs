/*
 * Tests the statistics path. StatisticsController collects events raised through its
 * StatisticsEvents and hands batches of them as JSON to an IStatisticsService. LocalStatistics
 * keeps batches in a SQLite statistics.db under a per-test folder, and StatisticsQueue resends
 * what is stored there. RecordingStatisticsService wraps the real StatisticsService so a test can
 * read which JSON went out and whether the server took it. The tests check that five events send
 * one batch, that topic-prediction toggles are counted, that an unreachable server leaves the
 * batch stored until Stop sends it, and that stored batches are retried, dropped or expired.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Online.Services;
using Shared;
using Statistics;
using Statistics.DB;
using Tests.Support;
using Xunit;

namespace Tests.StatisticsTests
{
    /// <summary>
    /// Hands each batch on to the statistics service and keeps what was sent and whether the service took it.
    /// </summary>
    class RecordingStatisticsService : IStatisticsService
    {
        readonly StatisticsService _service;

        public RecordingStatisticsService(StatisticsService service)
        {
            _service = service;
        }

        /// <summary>
        /// A ConcurrentQueue because AddAsync can finish on a thread other than the test's, which
        /// reads Calls while it waits.
        /// </summary>
        public ConcurrentQueue<(string json, bool sent)> Calls { get; } = new ConcurrentQueue<(string json, bool sent)>();

        public async Task<bool> AddAsync(string json)
        {
            // The call is recorded after the real send has finished, so Calls counts finished
            // sends, refused ones (sent false) included.
            var sent = await _service.AddAsync(json);
            Calls.Enqueue((json, sent));
            return sent;
        }

        public bool CanConnect()
        {
            return _service.CanConnect();
        }
    }

    [Collection("Online server")]
    public class StatisticsTests : IDisposable
    {
        readonly OnlineServer _server;
        /// <summary>
        /// A unique folder per test instance keeps each test's statistics.db apart; Dispose deletes
        /// it with its contents.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "statistics-" + Guid.NewGuid().ToString("N"));

        public StatisticsTests(OnlineServer server)
        {
            _server = server;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Blocks with Thread.Sleep instead of awaiting; the assert inside the loop fails the test
        /// once 30 seconds have passed.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var limit = DateTime.UtcNow.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < limit, "Timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Five different events, in the order FiveEvents lists them as sent.
        /// </summary>
        static void RaiseFiveEvents(StatisticsController controller)
        {
            var events = controller.StatisticsEvents;
            events.StartupEventHandler(null, EventArgs.Empty);
            events.ProfilePopupOpenedEventHandler(null, EventArgs.Empty);
            events.SpeedSliderPopupOpenedEventHandler(null, EventArgs.Empty);
            events.ToolbarClickEventHandler(null, ToolbarClickType.Pdf);
            events.GrammarActivatedEventHandler(null, EventArgs.Empty);
        }

        static string[] Events(string json)
        {
            // Turns each StatDataEvents entry into "Function:type", with an empty type when Data
            // is not an object; for example, a startup entry without a Data object becomes
            // "start:".
            return JObject.Parse(json)["StatDataEvents"].Select(e => (string)e["Function"] + ":" + (string)(e["Data"] as JObject)?["type"]).ToArray();
        }

        static readonly string[] FiveEvents = { "start:", "count:profileclick", "count:speedclick", "count:pdflinkclick", "count:grammaractivated" };

        [Fact]
        public async Task FifthEventSendsTheBatchToTheServer()
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);
            var service = new RecordingStatisticsService(new StatisticsService(_server.Log, rm));
            var local = new LocalStatistics(_folder);
            var controller = new StatisticsController(service, local, _server.Log, rm, false);
            controller.Start();

            RaiseFiveEvents(controller);
            // Stop comes after the send is recorded; Single below then also shows that Stop sent
            // no second batch.
            WaitFor(() => service.Calls.Count == 1);
            controller.Stop();
            controller.Dispose();

            var (json, sent) = service.Calls.Single();
            Assert.True(sent);
            Assert.Equal(FiveEvents, Events(json));
            // A batch the server accepted must not remain stored; a null state is used here to
            // read stored batches of any state.
            Assert.Empty(local.ReadItems(rm.GetUserId(), null));
        }

        [Fact]
        public async Task TopicPredictionSwitchedOnAndOff_CountsBothToggles()
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);
            var service = new RecordingStatisticsService(new StatisticsService(_server.Log, rm));
            var controller = new StatisticsController(service, new LocalStatistics(_folder), _server.Log, rm, false);
            controller.Start();
            var events = controller.StatisticsEvents;
            // As State sends it: one object, changed in place.
            var active = new ActiveProgram { WordPrediction = BState.On };

            // One object raised three times yields two toggle counts, on and then off, in the
            // expected list; with start and the two clicks that makes five events and one batch.
            events.StartupEventHandler(null, EventArgs.Empty);
            events.ActiveProgramsChanged(null, active);
            active.TopicWordPrediction = BState.On;
            events.ActiveProgramsChanged(null, active);
            active.TopicWordPrediction = BState.Off;
            events.ActiveProgramsChanged(null, active);
            events.ProfilePopupOpenedEventHandler(null, EventArgs.Empty);
            events.SpeedSliderPopupOpenedEventHandler(null, EventArgs.Empty);
            WaitFor(() => service.Calls.Count == 1);
            controller.Stop();
            controller.Dispose();

            Assert.Equal(new[] { "start:", "count:togglewordpredictionon", "count:togglewordpredictionoff", "count:profileclick", "count:speedclick" },
                Events(service.Calls.Single().json));
        }

        [Fact]
        public async Task BatchIsKeptLocallyWhileTheServerCannotBeReachedAndSentLater()
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);
            var statisticsService = new StatisticsService(_server.Log, rm);
            var url = statisticsService.Url;
            // Binding to port 0 gets a free loopback port, which is closed again at once, so sends
            // to the redirected Url find nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            statisticsService.Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/statistics";
            listener.Stop();
            var service = new RecordingStatisticsService(statisticsService);
            var local = new LocalStatistics(_folder);
            var controller = new StatisticsController(service, local, _server.Log, rm, false);
            controller.Start();

            RaiseFiveEvents(controller);
            // The batch ends up stored as Saved while Calls stays empty, so no AddAsync returned
            // while the server was out of reach.
            WaitFor(() => local.ReadItems(rm.GetUserId(), StateEnum.Saved).Count == 1);
            Assert.Empty(service.Calls);

            // With the real Url back, Stop sends the stored batch, which is then gone from local
            // storage.
            statisticsService.Url = url;
            controller.Stop();

            var (json, sent) = service.Calls.Single();
            Assert.True(sent);
            Assert.Equal(FiveEvents, Events(json));
            Assert.Empty(local.ReadItems(rm.GetUserId(), null));
        }

        [Fact]
        public void StoredBatchTheServerRefusesIsTriedThreeTimesMoreThenDropped()
        {
            var rm = _server.NewResourceManager();
            // A session id the server never issued, with no sign-in; the asserts below expect
            // every send to be refused.
            rm.SessionID = Guid.NewGuid();
            var service = new RecordingStatisticsService(new StatisticsService(_server.Log, rm));
            var local = new LocalStatistics(_folder);
            // One stored batch with an empty event list, added before any queue starts.
            local.AddItem(rm.GetUserId(), "{\"StatDataEvents\":[]}");
            LocalStatRecord Stored() => local.ReadItems(rm.GetUserId(), null).SingleOrDefault();

            var queue = new StatisticsQueue(service, local, rm, _server.Log);
            queue.Start();
            // Waits for the first counted failure; after Stop, the record must show Resending with
            // NumRetries 2.
            WaitFor(() => Stored().NumRetries == 1);
            queue.Stop();
            Assert.Equal((StateEnum.Resending, 2), (Stored().State, Stored().NumRetries));

            // A second queue resumes from the stored count. Once NumRetries reads 3 and Stop is
            // called, no record is left, and four refused sends are recorded across both queues.
            queue = new StatisticsQueue(service, local, rm, _server.Log);
            queue.Start();
            WaitFor(() => Stored().NumRetries == 3);
            queue.Stop();

            Assert.Null(Stored());
            Assert.Equal(4, service.Calls.Count(c => !c.sent));
        }

        [Fact]
        public void StoredBatchesOlderThanThreeMonthsAreDeletedWhenTheQueueStarts()
        {
            var rm = _server.NewResourceManager();
            var local = new LocalStatistics(_folder);
            local.AddItem(rm.GetUserId(), "{\"new\":1}");
            // Writes a row directly into the Statistics table so that its DateTimeAdded lies three
            // months and one day back, past the age the test name gives.
            using (var connection = new SQLiteConnection("Data Source=" + _folder + "/statistics.db;Version=3;"))
            {
                connection.Open();
                var insert = new SQLiteCommand("INSERT INTO Statistics (DateTimeAdded, UUID, StatData) VALUES (@DateTimeAdded, @UUID, @StatData)", connection);
                insert.Parameters.AddWithValue("@DateTimeAdded", DateTime.Now.AddMonths(-3).AddDays(-1));
                insert.Parameters.AddWithValue("@UUID", rm.GetUserId());
                insert.Parameters.AddWithValue("@StatData", "{\"old\":1}");
                insert.ExecuteNonQuery();
            }
            // Both rows exist before the queue starts, so the later drop to one is the queue's
            // doing.
            Assert.Equal(2, local.ReadItems(rm.GetUserId(), null).Count);

            // This resource manager is not signed in; only the removal at start is checked, and
            // the newer row must survive with its StatData unchanged.
            var queue = new StatisticsQueue(new StatisticsService(_server.Log, rm), local, rm, _server.Log);
            queue.Start();
            WaitFor(() => local.ReadItems(rm.GetUserId(), null).Count == 1);
            queue.Stop();

            Assert.Equal("{\"new\":1}", local.ReadItems(rm.GetUserId(), null).Single().StatData);
        }
    }
}
