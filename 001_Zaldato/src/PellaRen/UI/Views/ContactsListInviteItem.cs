/*
 * Overrides the contacts list item base so this item's UI priority is always zero.
 */
using PellaRen.Storage.Models;
namespace PellaRen.UI.Views
{
    class ContactsListInviteItem : ContactsListItemBase
    {
        public override int GetUIPriority()
        {
            return 0;
        }
    }
}
