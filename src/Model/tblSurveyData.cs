using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// The survey of one participant's contract for a course; the questions and answers are kept
    /// as XML in SurveyData.
    /// </summary>
    public class tblSurveyData : XPCustomObject
    {
        private readonly XmlText<ClassStorage> surveyData = new XmlText<ClassStorage>();

        public tblSurveyData(Session session) : base(session) { }
        public tblSurveyData() : base() { }

        public tblKursTimelineMainEntry CourseGuid { get; set; }
        public int ContractID { get; set; }
        public string ContractGuid { get; set; }
        public int ParticipantID { get; set; }
        public string ParticipantGuid { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string SurveyData { get; set; }

        public ClassStorage getSurveyData()
        {
            return surveyData.Get(SurveyData);
        }

        public void setSurveyData(ClassStorage value)
        {
            SurveyData = surveyData.Set(value);
        }
    }
}
