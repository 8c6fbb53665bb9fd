namespace PellaRen.Storage.Models
{
    /// <summary>
    /// A user the account knows, one instance per buid (see ContactsManager).
    /// </summary>
    public class Contact
    {
        public Contact(string buid)
        {
            Buid = buid;
        }

        public string Buid { get; }
    }
}
