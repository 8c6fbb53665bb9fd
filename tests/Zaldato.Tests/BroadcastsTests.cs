using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MessengerServer;
using Newtonsoft.Json.Linq;
using PellaRen;
using PellaRen.Managers;
using PellaRen.Storage.Models;
using Xunit;

namespace Zaldato.Tests
{
    /// <summary>
    /// The broadcasts job through the program's own ZALDATO services; other users act through the
    /// server stand-in. Each test starts signed off, with nothing on the server or in storage.
    /// </summary>
    public class BroadcastsTests : IDisposable
    {
        private readonly BroadcastServer server = ZALDATO.Broadcast;
        private readonly BroadcastsManager manager = ZALDATO.BroadcastsManager;
        private static readonly byte[] Video = { 1, 2, 3 };

        /// <summary>
        /// Clears whatever an earlier test or run left behind before this test starts.
        /// </summary>
        public BroadcastsTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Signs off first, so the deletes below happen while no user is signed on.
            ZALDATO.AccountManager.SignOff();
            server.GetBroadcastObjects(result =>
            {
                // The result holds an "objects" array of the server's ids, which are turned into
                // object ids before each delete.
                foreach (JToken id in result.Value<JArray>("objects"))
                {
                    server.DeleteBroadcast(ObjectId((string)id), _ => { });
                }
            });
            foreach (string objectId in ZALDATO.UserStorage.GetBroadcasts().Keys)
            {
                ZALDATO.UserStorage.RemoveBroadcast(objectId);
            }
        }

        /// <summary>
        /// A Broadcast is built only to read the object id it derives, so the helpers use the same
        /// form the manager holds.
        /// </summary>
        private static string ObjectId(string id)
        {
            return new Broadcast(id).ObjectId;
        }

        private Broadcast Held(string id)
        {
            // Finds the held broadcast that Get matches to a new Broadcast built from the same id.
            return manager.Broadcasts.Get(new Broadcast(id));
        }

        private string[] HeldIds()
        {
            // Sorted, like ObjectIds, so the comparisons do not depend on the order of the list.
            return manager.Broadcasts.Select(x => x.ObjectId).OrderBy(x => x).ToArray();
        }

        private static string[] ObjectIds(params string[] ids)
        {
            return ids.Select(ObjectId).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void InitialSignOnLoadsTheStoredBroadcastsAndSyncsWithTheServer()
        {
            string stored = server.PostBroadcast("alice", Video);
            string fresh = server.PostBroadcast("bob", Video);
            // Marked before sign-on, which keeps the viewed state for the sign-on to load from
            // storage.
            new Broadcast(stored).MarkAsViewed(false);

            ZALDATO.AccountManager.SignOn("me");

            Assert.Equal(ObjectIds(stored, fresh), HeldIds());
            Assert.True(Held(stored).IsViewed);
            Assert.False(Held(fresh).IsViewed);
            Assert.Equal(1, manager.UnviewedCount);
            // Assert.Same checks that the held broadcast shares the contact instance kept by
            // ContactsManager.
            Assert.Same(ZALDATO.ContactsManager.GetOrCreateContact("alice"), Held(stored).Contact);
            Assert.Equal(Video, File.ReadAllBytes(Held(fresh).LocalFilePath));
            JToken storedJson = ZALDATO.UserStorage.GetBroadcasts()[ObjectId(fresh)];
            // The stored JSON must hold the same local file path as the held broadcast.
            Assert.Equal(Held(fresh).LocalFilePath, storedJson.ToObject<Broadcast>().LocalFilePath);
        }

        [Fact]
        public void ASyncAddsNewBroadcastsRemovesThoseTheServerNoLongerHoldsAndKeepsTheCount()
        {
            ZALDATO.AccountManager.SignOn("me");
            string kept = server.PostBroadcast("alice", Video);
            string gone = server.PostBroadcast("bob", Video);
            // Leaves "gone" as the only unviewed one, then its removal by the server leaves no
            // unviewed broadcast until "added" arrives.
            Held(kept).MarkAsViewed(true);
            server.DeleteBroadcast(ObjectId(gone), _ => { });

            string added = server.PostBroadcast("carol", Video);

            Assert.Equal(ObjectIds(kept, added), HeldIds());
            Assert.Equal(1, manager.UnviewedCount);
            Assert.False(ZALDATO.UserStorage.GetBroadcasts().ContainsKey(ObjectId(gone)));
        }

        [Fact]
        public void AViewOfAHeldBroadcastAddsTheViewerAndAViewOfAnUnknownOneSyncs()
        {
            ZALDATO.AccountManager.SignOn("me");
            string id = server.PostBroadcast("alice", Video);

            server.ViewBroadcast(ObjectId(id), "carol");
            Assert.Equal(new[] { "carol" }, Held(id).Viewers.Select(x => x.Buid));

            // After the broadcast is removed locally, the next view names an unknown broadcast,
            // which should sync it back with both viewers.
            manager.RemoveBroadcast(Held(id));
            server.ViewBroadcast(ObjectId(id), "dave");
            Assert.Equal(new[] { "carol", "dave" }, Held(id).Viewers.Select(x => x.Buid));
        }

        [Fact]
        public void MarkingABroadcastViewedLowersTheCountOnceAndTellsTheServer()
        {
            ZALDATO.AccountManager.SignOn("me");
            string first = server.PostBroadcast("alice", Video);
            server.PostBroadcast("bob", Video);
            Assert.Equal(2, manager.UnviewedCount);

            Held(first).MarkAsViewed(true);
            // The second call must not lower the count again.
            Held(first).MarkAsViewed(true);

            Assert.Equal(1, manager.UnviewedCount);
            IList<string> viewers = null;
            server.GetViewers(ObjectId(first), result => viewers = result);
            // The server should list only the signed-on user "me" as a viewer.
            Assert.Equal(new[] { "me" }, viewers);
        }

        [Fact]
        public void AReconnectDoesNotLoadTheStorageAgainAndSignOffEmptiesTheList()
        {
            ZALDATO.AccountManager.SignOn("me");
            server.PostBroadcast("alice", Video);

            // A second sign-on as the same user must not load the stored broadcasts a second time,
            // so there is still one broadcast and the count stays 1.
            ZALDATO.AccountManager.SignOn("me");
            Assert.Single(manager.Broadcasts);
            Assert.Equal(1, manager.UnviewedCount);

            ZALDATO.AccountManager.SignOff();
            Assert.Empty(manager.Broadcasts);
            Assert.Equal(0, manager.UnviewedCount);
        }

        [Fact]
        public void ADeletedBroadcastIsGoneAfterTheSyncThatFollows()
        {
            ZALDATO.AccountManager.SignOn("me");
            string deleted = server.PostBroadcast("me", Video);
            string other = server.PostBroadcast("alice", Video);

            // The test expects the sync that follows the delete to remove it from the list and
            // from storage.
            manager.DeleteBroadcast(Held(deleted));

            Assert.Equal(ObjectIds(other), HeldIds());
            Assert.Equal(1, manager.UnviewedCount);
            Assert.False(ZALDATO.UserStorage.GetBroadcasts().ContainsKey(ObjectId(deleted)));
        }
    }
}
