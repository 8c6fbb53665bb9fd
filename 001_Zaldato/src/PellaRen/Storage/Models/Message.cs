namespace PellaRen.Storage.Models
{
    /// <summary>
    /// A message in a conversation.
    /// </summary>
    public class Message
    {
        public Message(string buid)
        {
            Buid = buid;
        }

        /// <summary>
        /// Id of the buddy who wrote the message; clicking the author opens the conversation
        /// with this id.
        /// </summary>
        public string Buid { get; }
    }
}
