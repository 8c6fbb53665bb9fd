/*
 * Chat list entry for a group call that holds one contact and reports a fixed UI priority of 1.
 */
using System.Windows;
using System.Windows.Controls;
using PellaRen.Storage.Models;

namespace PellaRen.UI.Views
{
    internal class ChatsListGroupCallItem : ChatsListItemBase
    {
        /// <summary>
        /// Only this class can set it, and only the constructor does.
        /// </summary>
        public Contact Contact { get; private set; }

        public ChatsListGroupCallItem(Contact contact)
        {
            Contact = contact;
        }

        /// <summary>
        /// Always returns 1, whatever the contact.
        /// </summary>
        public override int GetUIPriority()
        {
            return 1;
        }
    }
}
