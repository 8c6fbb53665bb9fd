/*
 * Overrides the chat list item base so this item's UI priority is always zero.
 */
namespace PellaRen.UI.Views
{
    class ChatsListInviteItem : ChatsListItemBase
    {
        public override int GetUIPriority()
        {
            return 0;
        }
    }
}
