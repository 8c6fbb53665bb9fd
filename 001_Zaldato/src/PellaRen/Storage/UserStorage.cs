using Newtonsoft.Json.Linq;
using PellaRen.Storage.Models;
using System.Collections.Generic;
using System.IO;

namespace PellaRen.Storage
{
    /// <summary>
    /// The user's broadcasts, kept as JSON by object id in one file.
    /// </summary>
    internal class UserStorage
    {
        private readonly string path;
        private readonly JObject broadcasts;

        public UserStorage(string path)
        {
            this.path = path;
            broadcasts = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        /// <summary>
        /// A copy, so the caller may change the storage while it goes through the entries.
        /// </summary>
        public IDictionary<string, JToken> GetBroadcasts()
        {
            return new Dictionary<string, JToken>(broadcasts);
        }

        /// <summary>
        /// Stores the broadcast, or replaces the one stored under its object id.
        /// </summary>
        public void AddBroadcast(Broadcast broadcast)
        {
            broadcasts[broadcast.ObjectId] = JObject.FromObject(broadcast);
            Save();
        }

        public void RemoveBroadcast(string objectId)
        {
            if (broadcasts.Remove(objectId))
            {
                Save();
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, broadcasts.ToString());
        }
    }
}
