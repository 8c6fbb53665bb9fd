using MessengerServer;
using PellaRen.Managers;
using PellaRen.Storage;
using System.IO;
using Zaldato.Main.Helper;

namespace PellaRen
{
    /// <summary>
    /// The client's services, one of each for the program, created together on first use.
    /// </summary>
    internal static class ZALDATO
    {
        internal static AccountManager AccountManager { get; } = new AccountManager();

        internal static UserStorage UserStorage { get; } = new UserStorage(Path.Combine(AppHelper.AppDataPath, "broadcasts.json"));

        internal static ContactsManager ContactsManager { get; } = new ContactsManager();

        internal static MonitorLog MonitorLog { get; } = new MonitorLog();

        /// <summary>
        /// The messenger server's broadcast service.
        /// </summary>
        internal static BroadcastServer Broadcast { get; } = new BroadcastServer();

        /// <summary>
        /// Created after AccountManager, whose sign-on events it subscribes to.
        /// </summary>
        internal static BroadcastsManager BroadcastsManager { get; } = new BroadcastsManager();

        static ZALDATO()
        {
            // The server's messages reach the client only while it is signed on.
            Broadcast.MessageReceived += message =>
            {
                if (AccountManager.IsSignedOn)
                {
                    BroadcastsManager.HandleMessage(message);
                }
            };
        }
    }
}
