namespace K3Daten
{
    /// <summary>
    /// A participant with fewer course dates in a course than the limit asked for.
    /// </summary>
    public class lessDatesParticipant
    {
        public int TNID { get; set; }
        public string guid { get; set; }
        public int vnr { get; set; }
        public int count { get; set; }
    }
}
