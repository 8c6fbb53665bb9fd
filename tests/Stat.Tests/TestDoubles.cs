using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Stat;
using Stat.src.callback;

namespace Stat.Tests
{
    /// <summary>
    /// Records each request as url + body (the batch's event ids joined by commas), then answers it.
    /// </summary>
    internal class RecordingSender : HttpSenderDelegate
    {
        private readonly List<(string url, string body)> sent = new List<(string url, string body)>();
        private readonly List<IStatCallback> unanswered = new List<IStatCallback>();
        /// <summary>Answer onSendFail instead of onSendSuccess.</summary>
        public bool fail;
        /// <summary>Keep the callback for answerAll, as an asynchronous HTTP client answers later.</summary>
        public bool deferAnswer;

        public void report(string url, MergedEvent mergedEvent, SendData data, IStatCallback senderCallback)
        {
            if (deferAnswer)
            {
                lock (unanswered) unanswered.Add(senderCallback);
            }
            else
            {
                answer(senderCallback, fail);
            }
            // Recorded after the answer, so a recorded request has been answered.
            lock (sent) sent.Add((url, Encoding.UTF8.GetString(data.data)));
        }

        public void answerAll(bool failed)
        {
            lock (unanswered)
            {
                unanswered.ForEach(c => answer(c, failed));
                unanswered.Clear();
            }
        }

        public int count { get { lock (sent) return sent.Count; } }
        public string[] bodies { get { lock (sent) return sent.Select(s => s.body).ToArray(); } }
        public string[] urls { get { lock (sent) return sent.Select(s => s.url).ToArray(); } }

        private static void answer(IStatCallback callback, bool failed)
        {
            if (failed) callback.onSendFail(500, 1, "refused");
            else callback.onSendSuccess(200);
        }
    }

    internal class TestEvent : SingleEvent
    {
        private readonly string id;
        private readonly Dictionary<string, string> map;
        public TestEvent(string id, Dictionary<string, string> map) { this.id = id; this.map = map; }
        public string getEventId() => id;
        public Dictionary<string, string> getEventMap() => map;
    }

    internal class TestBatch : MergedEvent
    {
        private readonly List<SingleEvent> events;
        public TestBatch(List<SingleEvent> events) { this.events = events; }
        public int uri() => 0;
        public List<SingleEvent> getEventList() => events;
        public byte[] toBytes() => Encoding.UTF8.GetBytes(string.Join(",", events.Select(e => e.getEventId())));
    }

    internal class TestFactory : EventFactory
    {
        public SingleEvent createSingleEvent(string appId, string eventId, Dictionary<string, string> eventInfo, StatInfoProvider infoProvider)
            => new TestEvent(eventId, eventInfo);

        public MergedEvent createMergedEvent(string appId, List<SingleEvent> eventList, StatInfoProvider infoProvider)
            => new TestBatch(eventList);
    }

    internal class RecordingLogger : Logger
    {
        private readonly int lvl;
        public readonly ConcurrentQueue<string> messages = new ConcurrentQueue<string>();
        public RecordingLogger(int lvl) { this.lvl = lvl; }
        public int level() => lvl;
        public void logV(string tag, string msg) => messages.Enqueue(msg);
        public void logD(string tag, string msg) => messages.Enqueue(msg);
        public void logI(string tag, string msg) => messages.Enqueue(msg);
        public void logW(string tag, string msg) => messages.Enqueue(msg);
        public void logE(string tag, string msg) => messages.Enqueue(msg);
    }
}
