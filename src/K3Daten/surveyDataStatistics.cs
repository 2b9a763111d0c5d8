using System;
using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// A row of the statistics over course survey data.
    /// </summary>
    public class surveyDataStatistics
    {
    }

    /// <summary>
    /// One answer of a participant's stored form, as a row of the survey statistics.
    /// </summary>
    public class surveyDataStatisticsParticipantsExtension
    {
        public int internalID { get; set; }
        public int RunningID { get; set; }
        public string Bogenname { get; set; }
        public string CustomerName { get; set; }
        public DateTime CreateDate { get; set; }
        public string Description { get; set; }
        public CustomDataExtensions.datatypes valueType { get; set; }
        public string value { get; set; }
        public string stringValues { get; set; }
        public decimal numberValues { get; set; }
        public DateTime dateTimeValues { get; set; }
        public bool boolValues { get; set; }
        public bool isMutliSelectable { get; set; }
        public string listItems { get; set; }
        public List<string> multiListItems { get; set; } = new List<string>();
    }
}
