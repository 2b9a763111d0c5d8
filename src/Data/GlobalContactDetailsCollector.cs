/*
 * Groups string values keyed by integers under a collection name; mailingList is public and starts
 * empty for each instance, so callers fill it directly.
 */
using System.Collections.Generic;

namespace K3Daten.Data
{
    public class GlobalContactDetailsCollector
    {
        private string collectionNameOfEmailIdentifier;

        public string CollectionNameOfEmailIdentifier
        {
            get { return collectionNameOfEmailIdentifier; }
            set { collectionNameOfEmailIdentifier = value; }
        }
        public Dictionary<int, string> mailingList = new Dictionary<int, string>();
    }
}
