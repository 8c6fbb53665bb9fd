/*
 * Keeps a sorted, observable list of broadcasts in step with the server and with user storage, and
 * keeps a running count of the ones not yet viewed. Sign-on events start the work: on first
 * sign-on the list is loaded from storage, and then a server sync replaces it with the server's
 * set of objects. Server messages feed in the same way, as sync lists or view reports. Every add,
 * remove or IsViewed change adjusts UnviewedCount, and sign-off clears both the list and the
 * count.
 */
using PellaRen.Collections;
using PellaRen.Storage.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace PellaRen.Managers
{
    class BroadcastsManager : INotifyPropertyChanged
    {
        SortedObservableCollection<Broadcast> broadcasts;
        int unviewedCount;

        private static readonly Logger log = LogManager.GetLogger(typeof(BroadcastsManager).Name);

        public BroadcastsManager()
        {
            broadcasts = new SortedObservableCollection<Broadcast>(null, null);
            broadcasts.CollectionChanged += Broadcasts_CollectionChanged;
            // The handlers are attached here so each sign-on loads or syncs the list and each
            // sign-off clears it.
            ZALDATO.AccountManager.SignedOn += HandleSignedOn;
            ZALDATO.AccountManager.SignedOff += HandleSignedOff;
        }

        private void HandleSignedOn(object sender, EventArg<SignOnData> e)
        {
            // Stored broadcasts are loaded before syncing so the sync compares against them: ones
            // still on the server are kept rather than added again, and the rest are removed from
            // storage.
            if (e.Arg.IsInitialSignOn)
            {
                InitBroadcastsFromStorage();
            }

            SyncBroadcasts();
        }

        private void HandleSignedOff(object sender, EventArgs e)
        {
            // The count is set to zero directly instead of decrementing per item; handlers are
            // detached first so the cleared items no longer affect it.
            UnviewedCount = 0;
            foreach (Broadcast broadcast in broadcasts)
            {
                broadcast.PropertyChanged -= Broadcast_PropertyChanged;
            }
            broadcasts.Clear();
        }

        private void InitBroadcastsFromStorage()
        {
            foreach (var kv in ZALDATO.UserStorage.GetBroadcasts())
            {
                var broadcast = JsonConvert.DeserializeObject<Broadcast>(kv.Value.ToString());
                broadcasts.Add(broadcast);
                broadcast.PropertyChanged += Broadcast_PropertyChanged;
                broadcast.LoadVideo();

                if (!broadcast.IsViewed)
                {
                    UnviewedCount++;
                }
            }
        }

        private void Broadcast_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsViewed")
            {
                if (((Broadcast)sender).IsViewed)
                {
                    UnviewedCount--;
                }
                else
                {
                    UnviewedCount++;
                }
            }
        }

        private void Broadcasts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only "sync_broadcast" and "view_broadcast" are handled; any other name is ignored.
        /// </summary>
        internal void HandleMessage(JObject jObj)
        {
            string name = jObj.Value<string>("name");
            var edata = jObj.Value<JObject>("edata");

            if (name.Equals("sync_broadcast"))
            {
                HandleSyncBroadcast(edata);
            }
            else if (name.Equals("view_broadcast"))
            {
                HandleViewBroadcast(edata);
            }
        }

        private void HandleViewBroadcast(JObject edata)
        {
            var objectId = edata.Value<string>("object");
            var buid = edata.Value<string>("buid");
            var broadcast = GetBroadcast(objectId);

            if (broadcast != null)
            {
                broadcast.AddViewer(ZALDATO.ContactsManager.GetOrCreateContact(buid));
            }
            else
            {
                // An unknown object id means the local list is out of date, so a full sync is
                // requested instead of recording the viewer.
                SyncBroadcasts();
            }
        }

        internal void DeleteBroadcast(Broadcast broadcast)
        {
            // The local list is not changed here; once the server responds, whatever the result,
            // the resync drops the deleted item through UpdateBroadcasts.
            ZALDATO.Broadcast.DeleteBroadcast(broadcast.ObjectId, (result) =>
            {
                SyncBroadcasts();
            });
        }

        private void HandleSyncBroadcast(JObject edata)
        {
            UpdateBroadcasts(edata.Value<JArray>("objects"));
        }

        public void SyncBroadcasts()
        {
            log.Info("Syncing broadcasts");
            ZALDATO.Broadcast.GetBroadcastObjects((result) =>
            {
                if (result.HasValues)
                {
                    UpdateBroadcasts(result.Value<JArray>("objects"));
                }
                else
                {
                    log.Error("result has no values");
                }
            });
        }

        public SortedObservableCollection<Broadcast> Broadcasts
        {
            get
            {
                return broadcasts;
            }
        }

        /// <summary>
        /// Matching relies on Broadcast equality. For example, local {A, B} and server {B, C} give:
        /// A removed, C added, then SyncViewers on B and C.
        /// </summary>
        private void UpdateBroadcasts(JArray objects)
        {
            List<Broadcast> newBroadcasts = objects.Select(x => new Broadcast(x.ToObject<string>())).ToList();

            log.Info("Updating broadcasts");

            // Enumerates a copy, because RemoveBroadcast changes the collection inside the loop.
            foreach (Broadcast broadcast in broadcasts.ToList())
            {
                if (!newBroadcasts.Contains(broadcast))
                {
                    RemoveBroadcast(broadcast);
                }
            }

            foreach (Broadcast broadcast in newBroadcasts)
            {
                if (!broadcasts.Contains(broadcast))
                {
                    AddBroadcast(broadcast);
                }
                // Get returns the instance already held in the list, so viewers sync on the
                // tracked object, not the freshly built one.
                broadcasts.Get(broadcast).SyncViewers();
            }
        }

        public void RemoveBroadcast(Broadcast broadcast)
        {
            // The count is lowered only for unviewed items, matching how AddBroadcast and the load
            // step raised it.
            if (!broadcast.IsViewed)
            {
                UnviewedCount--;
            }

            ZALDATO.UserStorage.RemoveBroadcast(broadcast.ObjectId);
            broadcasts.Remove(broadcast);
            // Detaching keeps later IsViewed changes on a removed item from moving the count.
            broadcast.PropertyChanged -= Broadcast_PropertyChanged;
        }

        private void AddBroadcast(Broadcast broadcast)
        {
            if (!broadcast.IsViewed)
            {
                UnviewedCount++;
            }

            // The handler is attached before UpdateTimestamp and LoadVideo, so any IsViewed change
            // they raise is counted.
            broadcast.PropertyChanged += Broadcast_PropertyChanged;
            broadcast.UpdateTimestamp();
            broadcast.LoadVideo();
            ZALDATO.UserStorage.AddBroadcast(broadcast);
            broadcasts.Add(broadcast);
        }

        private Broadcast GetBroadcast(string objectId)
        {
            // Builds a throwaway Broadcast only to look one up by equality; the stored instance is
            // returned, not this one.
            var broadcast = new Broadcast("hack#" + objectId);

            if (!broadcasts.Contains(broadcast))
            {
                return null;
            }

            return broadcasts.Get(broadcast);
        }

        #region INotifyPropertyChanged

        public int UnviewedCount
        {
            get
            {
                return unviewedCount;
            }
            set
            {
                // PropertyChanged is raised only when the value really changes.
                if (unviewedCount != value)
                {
                    unviewedCount = value;
                    OnPropertyChanged("UnviewedCount");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local keeps it from becoming null between the check and the
            // call if the last subscriber detaches.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
