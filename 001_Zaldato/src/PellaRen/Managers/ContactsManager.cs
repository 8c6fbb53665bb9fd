/*
 * Hands out one Contact per buid: the first request for a buid creates and keeps it, and every
 * later request returns that same instance.
 */
using PellaRen.Storage.Models;
using System.Collections.Generic;

namespace PellaRen.Managers
{
    /// <summary>
    /// Holds one Contact per buid.
    /// </summary>
    internal class ContactsManager
    {
        private readonly Dictionary<string, Contact> contacts = new Dictionary<string, Contact>();

        /// <summary>
        /// A null buid throws from the dictionary lookup.
        /// </summary>
        public Contact GetOrCreateContact(string buid)
        {
            if (!contacts.TryGetValue(buid, out Contact contact))
            {
                contact = new Contact(buid);
                contacts[buid] = contact;
            }
            return contact;
        }
    }
}
