using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// The base prices of one course date, kept in tblKursTimeline.PriceInformation.
    /// </summary>
    public class CBasePriceCourseUnit
    {
        public List<basePriceCourseUnit> Data { get; set; } = new List<basePriceCourseUnit>();
    }

    public class basePriceCourseUnit
    {
        public string BasePriceDescription { get; set; }
        public decimal basePriceNetto { get; set; }
        public decimal basePriceBrutto { get; set; }
    }
}
