using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Zaldato.Main.Helper;

namespace PellaRen.Storage.Models
{
    /// <summary>
    /// A broadcast (highlight) a contact posted. Its server id is "buid#objectId": the part before
    /// '#' names the contact who posted it, the part after it is the object id, by which two
    /// broadcasts are equal. Newer broadcasts sort first. Kept in UserStorage as JSON, and stored
    /// again whenever its state changes.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Broadcast : INotifyPropertyChanged, IComparable<Broadcast>
    {
        /// <summary>
        /// Folder of the downloaded videos.
        /// </summary>
        private static readonly string VideosPath = Path.Combine(AppHelper.AppDataPath, "Broadcasts");

        [JsonProperty("id")]
        private readonly string id;

        /// <summary>
        /// When the broadcast was received; set by UpdateTimestamp.
        /// </summary>
        [JsonProperty("timestamp")]
        private DateTime timestamp;

        [JsonProperty("isViewed")]
        private bool isViewed;

        [JsonProperty("localFilePath")]
        private string localFilePath;

        /// <summary>
        /// Buids of the contacts who viewed it, each once.
        /// </summary>
        [JsonProperty("viewers")]
        private readonly List<string> viewers = new List<string>();

        public Broadcast(string id)
        {
            this.id = id;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ObjectId
        {
            get { return id.Substring(id.IndexOf('#') + 1); }
        }

        /// <summary>
        /// The contact who posted it.
        /// </summary>
        public Contact Contact
        {
            get { return ZALDATO.ContactsManager.GetOrCreateContact(id.Substring(0, id.IndexOf('#'))); }
        }

        public bool IsViewed
        {
            get { return isViewed; }
            private set
            {
                if (isViewed != value)
                {
                    isViewed = value;
                    OnPropertyChanged(nameof(IsViewed));
                }
            }
        }

        /// <summary>
        /// Null until the video is downloaded.
        /// </summary>
        public string LocalFilePath
        {
            get { return localFilePath; }
            private set
            {
                if (localFilePath != value)
                {
                    localFilePath = value;
                    OnPropertyChanged(nameof(LocalFilePath));
                }
            }
        }

        public IEnumerable<Contact> Viewers
        {
            get { return viewers.Select(ZALDATO.ContactsManager.GetOrCreateContact); }
        }

        public void AddViewer(Contact contact)
        {
            if (!viewers.Contains(contact.Buid))
            {
                viewers.Add(contact.Buid);
                Store();
            }
        }

        /// <summary>
        /// Downloads the video from the server, unless its file is already there.
        /// </summary>
        public void LoadVideo()
        {
            if (LocalFilePath != null && File.Exists(LocalFilePath))
            {
                return;
            }
            ZALDATO.Broadcast.GetVideo(ObjectId, video =>
            {
                // The server no longer holds it.
                if (video == null)
                {
                    return;
                }
                Directory.CreateDirectory(VideosPath);
                string path = Path.Combine(VideosPath, ObjectId + ".mp4");
                File.WriteAllBytes(path, video);
                LocalFilePath = path;
            });
        }

        public void UpdateTimestamp()
        {
            timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Takes the viewers the server recorded.
        /// </summary>
        public void SyncViewers()
        {
            ZALDATO.Broadcast.GetViewers(ObjectId, buids =>
            {
                List<string> added = buids.Except(viewers).ToList();
                if (added.Count > 0)
                {
                    viewers.AddRange(added);
                    Store();
                }
            });
        }

        /// <summary>
        /// Marks it viewed and, when tellServer is set, tells the server that the signed-on user
        /// viewed it.
        /// </summary>
        public void MarkAsViewed(bool tellServer)
        {
            IsViewed = true;
            if (tellServer)
            {
                ZALDATO.Broadcast.ViewBroadcast(ObjectId, ZALDATO.AccountManager.Buid);
            }
        }

        public int CompareTo(Broadcast other)
        {
            return other.timestamp.CompareTo(timestamp);
        }

        public override bool Equals(object obj)
        {
            return obj is Broadcast other && other.ObjectId == ObjectId;
        }

        public override int GetHashCode()
        {
            return ObjectId.GetHashCode();
        }

        private void Store()
        {
            ZALDATO.UserStorage.AddBroadcast(this);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            Store();
        }
    }
}
