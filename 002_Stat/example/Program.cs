using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using Stat;
using Stat.src.callback;

namespace StatExample
{
    /// <summary>
    /// Reports the event ids given on the command line to the report URL and prints the answer.
    /// Usage: dotnet run -- URL EVENT_ID...
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: StatExample URL EVENT_ID...");
                return 2;
            }
            HttpSender sender = new HttpSender();
            ZensalioStat stat = ZensalioStat.createNewInstance("example", args[0], sender,
                new EmptyInfoProvider(), new JsonEventFactory(), new ConsoleLogger());
            stat.onNetworkStateChanged(1);
            for (int i = 1; i < args.Length; i++)
            {
                // The last event is sent at once instead of waiting for the 10 s timer.
                stat.report(args[i], new Dictionary<string, string> { { "index", i.ToString() } }, i == args.Length - 1);
            }
            if (!sender.answered.Wait(TimeSpan.FromSeconds(30)))
            {
                Console.Error.WriteLine("no answer");
                return 1;
            }
            return sender.success ? 0 : 1;
        }
    }

    internal class JsonEvent : SingleEvent
    {
        private readonly string eventId;
        private readonly Dictionary<string, string> eventMap;

        public JsonEvent(string eventId, Dictionary<string, string> eventMap)
        {
            this.eventId = eventId;
            this.eventMap = eventMap;
        }

        public string getEventId() => eventId;
        public Dictionary<string, string> getEventMap() => eventMap;
    }

    internal class JsonBatch : MergedEvent
    {
        private readonly string appId;
        private readonly List<SingleEvent> events;

        public JsonBatch(string appId, List<SingleEvent> events)
        {
            this.appId = appId;
            this.events = events;
        }

        public int uri() => 0;
        public List<SingleEvent> getEventList() => events;

        public byte[] toBytes()
        {
            return JsonSerializer.SerializeToUtf8Bytes(new
            {
                appId,
                events = events.Select(e => new { eventId = e.getEventId(), map = e.getEventMap() })
            });
        }
    }

    internal class JsonEventFactory : EventFactory
    {
        public SingleEvent createSingleEvent(string appId, string eventId, Dictionary<string, string> eventInfo, StatInfoProvider infoProvider)
        {
            return new JsonEvent(eventId, eventInfo);
        }

        public MergedEvent createMergedEvent(string appId, List<SingleEvent> eventList, StatInfoProvider infoProvider)
        {
            return new JsonBatch(appId, eventList);
        }
    }

    /// <summary>
    /// POSTs each batch with HttpClient on the calling (worker) thread and reports the HTTP status.
    /// </summary>
    internal class HttpSender : HttpSenderDelegate
    {
        private readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        public readonly ManualResetEventSlim answered = new ManualResetEventSlim();
        public bool success;

        public void report(string url, MergedEvent mergedEvent, SendData data, IStatCallback senderCallback)
        {
            Console.WriteLine("sent to " + url + ": " + Encoding.UTF8.GetString(data.data));
            try
            {
                ByteArrayContent content = new ByteArrayContent(data.data);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });
                int status = (int)response.StatusCode;
                Console.WriteLine("answer: " + status + " " + response.Content.ReadAsStringAsync().Result);
                success = response.IsSuccessStatusCode;
                if (success)
                {
                    senderCallback.onSendSuccess(status);
                }
                else
                {
                    senderCallback.onSendFail(status, 0, response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("answer: none, " + e.Message);
                senderCallback.onSendFail(0, -1, e.Message);
            }
            answered.Set();
        }
    }

    internal class ConsoleLogger : Logger
    {
        // 1 = debug, so the library's "send manager send suc" is shown.
        public int level() => 1;
        public void logV(string tag, string msg) => Console.WriteLine("V/" + tag + ": " + msg);
        public void logD(string tag, string msg) => Console.WriteLine("D/" + tag + ": " + msg);
        public void logI(string tag, string msg) => Console.WriteLine("I/" + tag + ": " + msg);
        public void logW(string tag, string msg) => Console.WriteLine("W/" + tag + ": " + msg);
        public void logE(string tag, string msg) => Console.WriteLine("E/" + tag + ": " + msg);
    }

    /// <summary>
    /// Only handed to the factory, which does not read it.
    /// </summary>
    internal class EmptyInfoProvider : StatInfoProvider
    {
        public string getDeviceId() => "";
        public int getUid() => 0;
        public string getHdid() => "";
        public string getMac() => "";
        public string getCountryCode() => "";
        public string getUserId() => "";
        public string getUserType() => "";
        public string getLinkType() => "";
        public string getAdvertisingId() => "";
        public string getAccountCountryCode() => "";
        public string getSIMCountryCode() => "";
        public int getLatitude() => 0;
        public int getLongitude() => 0;
        public string getOSType() => "";
        public string getOSDesc() => "";
        public string getYySDKVer() => "";
        public string getPhoneNo() => "";
        public int getClientIP() => 0;
        public string getImei() => "";
        public string getImsi() => "";
        public long getAdjustedTs() => 0;
        public int getLinkdState() => 0;
        public string getAppsflyerId() => "";
        public string getAppChannel() => "";
        public string getViewerGender() => "";
        public string getMarketSource() => "";
        public int getLoginState() => 0;
        public string getProvince() => "";
        public long getUid64() => 0;
        public int getVersionCode() => 0;
        public Dictionary<string, string> getCommonReserveMap() => new Dictionary<string, string>();
        public Dictionary<string, string> getDauReserveMap() => new Dictionary<string, string>();
    }
}
