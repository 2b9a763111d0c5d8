namespace K3Daten
{
    /// <summary>
    /// Extra hourly fee for course leader and assistant at one location (an entry of
    /// abweichendeAbrechnungJeLocation.ClientConfiguration).
    /// </summary>
    public class AbrechnungsbetragJeLocation
    {
        public int locID { get; set; }
        public decimal BetragKL { get; set; }
        public decimal BetragAssistent { get; set; }
    }
}
