namespace PellaRen.UI.Views
{
    /// <summary>
    /// Base of the entries of the contacts list.
    /// </summary>
    abstract class ContactsListItemBase
    {
        /// <summary>
        /// Compared with the other entries' values to place this entry in the list.
        /// </summary>
        public abstract int GetUIPriority();
    }
}
