using NLog;

namespace PellaRen.Helpers
{
    /// <summary>
    /// Moves the client to the screens that messages link to.
    /// </summary>
    internal static class NavigationManager
    {
        private static readonly Logger log = LogManager.GetLogger(nameof(NavigationManager));

        /// <summary>
        /// Would open the conversation with cid. The client has no conversation screen, and no
        /// place yet where one is shown, so the request is only logged; the two options, which
        /// the caller passes as true and false, belong to that screen and are unused.
        /// </summary>
        internal static void NavigateToConversation(string cid, bool option1, bool option2)
        {
            log.Info("No conversation screen to open for " + cid);
        }
    }
}
