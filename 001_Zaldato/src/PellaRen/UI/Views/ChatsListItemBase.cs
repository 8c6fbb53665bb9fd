namespace PellaRen.UI.Views
{
    /// <summary>
    /// Base of the entries of the chats list.
    /// </summary>
    abstract class ChatsListItemBase
    {
        /// <summary>
        /// Compared with the other entries' values to place this entry in the list.
        /// </summary>
        public abstract int GetUIPriority();
    }
}
