// Stand-in for the messenger server's broadcast service, which can't be had. It holds in memory
// the broadcast objects posted to it, with their video bytes and viewers; answers the client's
// calls through callbacks, as the server's protocol does; and pushes the broadcast messages that
// the server sends its clients.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MessengerServer
{
    public class BroadcastServer
    {
        private class BroadcastObject
        {
            public string Id;
            public byte[] Video;
            public readonly List<string> Viewers = new List<string>();
        }

        /// <summary>
        /// The held objects by object id, the part of a broadcast id after '#'.
        /// </summary>
        private readonly Dictionary<string, BroadcastObject> objects = new Dictionary<string, BroadcastObject>();

        /// <summary>
        /// Messages pushed to the client, shaped {"name": ..., "edata": {...}}:
        /// "sync_broadcast" after a post, "view_broadcast" after a view.
        /// </summary>
        public event Action<JObject> MessageReceived;

        /// <summary>
        /// A user posts a broadcast. Its id is "buid#objectId".
        /// </summary>
        public string PostBroadcast(string buid, byte[] video)
        {
            string objectId = Guid.NewGuid().ToString("N");
            string id = buid + "#" + objectId;
            objects[objectId] = new BroadcastObject { Id = id, Video = video };
            Push("sync_broadcast", new JObject { ["objects"] = ObjectIds() });
            return id;
        }

        /// <summary>
        /// A user views a broadcast; each viewer is recorded once.
        /// </summary>
        public void ViewBroadcast(string objectId, string viewerBuid)
        {
            if (!objects.TryGetValue(objectId, out BroadcastObject broadcast))
            {
                return;
            }
            if (!broadcast.Viewers.Contains(viewerBuid))
            {
                broadcast.Viewers.Add(viewerBuid);
            }
            Push("view_broadcast", new JObject { ["object"] = objectId, ["buid"] = viewerBuid });
        }

        public void GetBroadcastObjects(Action<JObject> callback)
        {
            callback(new JObject { ["objects"] = ObjectIds() });
        }

        public void DeleteBroadcast(string objectId, Action<JObject> callback)
        {
            callback(new JObject { ["deleted"] = objects.Remove(objectId) });
        }

        /// <summary>
        /// Answers null for an object the server does not hold.
        /// </summary>
        public void GetVideo(string objectId, Action<byte[]> callback)
        {
            callback(objects.TryGetValue(objectId, out BroadcastObject broadcast) ? broadcast.Video : null);
        }

        public void GetViewers(string objectId, Action<IList<string>> callback)
        {
            callback(objects.TryGetValue(objectId, out BroadcastObject broadcast) ? broadcast.Viewers.ToList() : new List<string>());
        }

        private JArray ObjectIds()
        {
            return new JArray(objects.Values.Select(x => x.Id));
        }

        private void Push(string name, JObject edata)
        {
            MessageReceived?.Invoke(new JObject { ["name"] = name, ["edata"] = edata });
        }
    }
}
