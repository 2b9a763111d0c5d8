using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// The availability periods of a course leader (tblTeilnehmer.AvailabilityPlanStorage).
    /// </summary>
    public class AvailabilityPlan
    {
        public List<AvailabilityPeriod> AvailabilityPeriods { get; set; } = new List<AvailabilityPeriod>();
    }
}
