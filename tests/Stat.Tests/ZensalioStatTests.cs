/*
 * Drives ZensalioStat through its public calls with the recording doubles and checks the bodies
 * and URLs that reach the sender. Sending happens on the library's worker, so each test polls with
 * waitFor until the expected count appears, then uses quiet to make sure no extra request follows.
 * xUnit builds a new instance for each test, so each test starts with a fresh sender. Network
 * state 1 lets sending happen and state 2 holds it back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Stat;
using Stat.src.queue;
using Xunit;

namespace Stat.Tests
{
    public class ZensalioStatTests
    {
        private const string Url = "http://stat.test/report";
        private readonly RecordingSender sender = new RecordingSender();
        private static readonly Dictionary<string, string> Map = new Dictionary<string, string> { { "k", "v" } };

        // The info provider is only handed to the factory, which does not read it.
        private ZensalioStat create(Logger logger = null)
            => ZensalioStat.createNewInstance("app", Url, sender, null, new TestFactory(), logger);

        /// <summary>
        /// Reports network state 1 before any event is queued, so the worker can send as soon as it
        /// has a batch.
        /// </summary>
        private ZensalioStat online(Logger logger = null)
        {
            ZensalioStat stat = create(logger);
            stat.onNetworkStateChanged(1);
            return stat;
        }

        /// <summary>
        /// For example, ids(3) gives "e0", "e1" and "e2".
        /// </summary>
        private static string[] ids(int count) => Enumerable.Range(0, count).Select(i => "e" + i).ToArray();

        /// <summary>
        /// Checks every 10 ms and fails the test once timeoutMs has passed without the condition
        /// holding.
        /// </summary>
        private static void waitFor(Func<bool> condition, int timeoutMs = 3000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
                Thread.Sleep(10);
            }
        }

        /// <summary>Gives the worker time to do what it should not do, before a check that nothing was sent.</summary>
        private static void quiet() => Thread.Sleep(300);

        [Fact]
        public void TwentyQueuedEventsGoOutAtOnceAsOneBatch()
        {
            // No event is flagged as immediate, so only reaching twenty queued events can start
            // this send.
            ZensalioStat stat = online();
            foreach (string id in ids(20)) stat.report(id, Map, false);
            waitFor(() => sender.count == 1);
            // Waits long enough to show that no second, empty or partial request follows the
            // batch.
            quiet();
            Assert.Equal(new[] { string.Join(",", ids(20)) }, sender.bodies);
        }

        [Fact]
        public void ImmediatelySendsWhatIsQueuedNow()
        {
            ZensalioStat stat = online();
            stat.report("a", Map, false);
            // The true flag on "b" sends "a" along with it in one request.
            stat.report("b", Map, true);
            waitFor(() => sender.count == 1);
            Assert.Equal(new[] { "a,b" }, sender.bodies);
        }

        [Fact]
        public void FewerThanTwentyGoOutAfterTheTenSecondTimer()
        {
            Stopwatch watch = Stopwatch.StartNew();
            ZensalioStat stat = online();
            stat.report("a", Map, false);
            stat.report("b", Map, false);
            waitFor(() => sender.count == 1, 15000);
            // Measured from before the instance is created, which allows for the timer's start and
            // for the polling delay.
            Assert.InRange(watch.Elapsed.TotalSeconds, 9.5, 15);
            Assert.Equal(new[] { "a,b" }, sender.bodies);
        }

        [Fact]
        public void NothingIsSentOfflineAndNetworkStateOneSendsWhatWaitsInBatchesOfTwenty()
        {
            ZensalioStat stat = create();
            stat.onNetworkStateChanged(2);
            string[] events = ids(25);
            // Only the last event is flagged as immediate, which shows that even that flag sends
            // nothing while the state is 2.
            foreach (string id in events) stat.report(id, Map, id == events.Last());
            quiet();
            Assert.Empty(sender.bodies);

            // 20 or more waiting go out at once; fewer would wait for the 10 s timer.
            stat.onNetworkStateChanged(1);
            waitFor(() => sender.count == 2);
            // 25 events make one batch of e0 to e19 and a second batch of e20 to e24.
            Assert.Equal(new[] { string.Join(",", events.Take(20)), string.Join(",", events.Skip(20)) }, sender.bodies);
        }

        [Fact]
        public void FailedBatchIsSentAgainAtMostThreeMoreTimesThenDropped()
        {
            // Answered inside report(), each failure is queued again before batchSend's retry loop
            // looks again, so all three retries go out in the same flush.
            sender.fail = true;
            ZensalioStat stat = online();
            stat.report("a", Map, true);
            waitFor(() => sender.count == 4);
            quiet();
            sender.fail = false;
            stat.report("b", Map, true);
            waitFor(() => sender.count == 5);
            // Four copies of "a" are the first try plus three retries; "b" going out alone shows
            // "a" was then dropped.
            Assert.Equal(new[] { "a", "a", "a", "a", "b" }, sender.bodies);
        }

        [Fact]
        public void BatchThatFailsAfterTheFlushIsSentAgainOnTheNextFlush()
        {
            // The failure now arrives after the flush has ended, as it would from a real
            // asynchronous client.
            sender.deferAnswer = true;
            ZensalioStat stat = online();
            stat.report("a", Map, true);
            waitFor(() => sender.count == 1);
            sender.answerAll(failed: true);
            quiet();
            Assert.Equal(new[] { "a" }, sender.bodies);

            // New events go first, then the retries.
            stat.report("b", Map, true);
            waitFor(() => sender.count == 3);
            // After "b" the failed "a" is sent once more, which is the third request.
            Assert.Equal(new[] { "a", "b", "a" }, sender.bodies);
        }

        [Fact]
        public void NextBatchGoesToTheUrlSetBySetReportUrl()
        {
            ZensalioStat stat = online();
            stat.report("a", Map, true);
            waitFor(() => sender.count == 1);
            stat.setReportUrl("http://other.test/report");
            stat.report("b", Map, true);
            waitFor(() => sender.count == 2);
            // The first batch keeps the URL given to createNewInstance.
            Assert.Equal(new[] { Url, "http://other.test/report" }, sender.urls);
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(2, false)]
        public void LoggerLevelFiltersTheDebugSendMessage(int level, bool logged)
        {
            RecordingLogger logger = new RecordingLogger(level);
            ZensalioStat stat = online(logger);
            stat.report("a", Map, true);
            waitFor(() => sender.count == 1);
            // The check is on a debug message the library logs after a successful send, which is
            // expected at level 1 and not at level 2.
            Assert.Equal(logged, logger.messages.Contains("send manager send suc"));
        }

        [Fact]
        public void QueueDropsItsOldestEventPastItsCap()
        {
            // The cap check is greater-than, so a queue capped at 2 holds 3.
            SendQueue<string> queue = new SendQueue<string>(2);
            foreach (string id in new[] { "a", "b", "c", "d" }) queue.addData(id);
            // Pushing "d" past three held items drops "a", the oldest.
            Assert.Equal(new[] { "b", "c", "d" }, queue.getData(10));
        }
    }
}
