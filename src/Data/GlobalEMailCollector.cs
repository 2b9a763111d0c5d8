/*
 * Groups string values keyed by tblTeilnehmer objects under a collection name; the public
 * mailingList starts empty for each instance and callers fill it directly.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace K3Daten.Data
{
    public class GlobalEMailCollector
    {
        private string collectionNameOfEmailIdentifier;

        public string CollectionNameOfEmailIdentifier
        {
            get { return collectionNameOfEmailIdentifier; }
            set { collectionNameOfEmailIdentifier = value; }
        }
        public Dictionary<tblTeilnehmer, string> mailingList = new Dictionary<tblTeilnehmer, string>();
    }
}
