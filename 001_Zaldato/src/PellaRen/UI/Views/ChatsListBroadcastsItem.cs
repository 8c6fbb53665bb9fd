/*
 * Gives the chat list one shared entry with UI priority 1 that exposes the app's broadcasts
 * manager.
 */
namespace PellaRen.UI.Views
{
    class ChatsListBroadcastsItem : ChatsListItemBase
    {
        static ChatsListBroadcastsItem instance;

        /// <summary>
        /// The private constructor means the only instance comes from Instance.
        /// </summary>
        private ChatsListBroadcastsItem() : base()
        {
        }
        public override int GetUIPriority()
        {
            return 1;
        }

        public static ChatsListBroadcastsItem Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ChatsListBroadcastsItem();
                }
                return instance;
            }
        }

        public Managers.BroadcastsManager BroadcastsManager
        {
            get
            {
                return ZALDATO.BroadcastsManager;
            }
        }
    }
}
