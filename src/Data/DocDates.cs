/*
 * Plain data holder pairing a document ID with a DateTime, both passed straight to their backing
 * fields without validation.
 */
using System;

namespace K3Daten.Data
{
    public class DocDates
    {
        private DateTime date;

        private int docID;

        public int DocID
        {
            get { return docID; }
            set { docID = value; }
        }

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }
    }
}
