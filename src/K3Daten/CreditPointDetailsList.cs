using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// The credit points per lesson of a course template (tblKursPool.CreditPointInformationPerLesson).
    /// </summary>
    public class CreditPointDetailsList
    {
        public List<CreditPointDetails> CreditPointsList { get; set; } = new List<CreditPointDetails>();
    }

    public class CreditPointDetails
    {
        public decimal CreditPoints { get; set; }
    }
}
