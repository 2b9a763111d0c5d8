/*
 * Plain data holder pairing an integer TNID with a string ItemContent, both passed straight to
 * their backing fields without checks.
 */
namespace K3Daten.Data
{
    public class ContactDetailsForMapper
    {
        private string itemContent;

        private int tNID;
        public int TNID
        {
            get { return tNID; }
            set { tNID = value; }
        }

        public string ItemContent
        {
            get { return itemContent; }
            set { itemContent = value; }
        }
    }
}
