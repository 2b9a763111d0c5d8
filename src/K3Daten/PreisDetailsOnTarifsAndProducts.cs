namespace K3Daten
{
    /// <summary>
    /// An extra price line of a tariff or product, kept net with its VAT rate.
    /// </summary>
    public class PreisDetailsOnTarifsAndProducts
    {
        public string Description { get; set; }
        public decimal PreisNetto { get; set; }
        public decimal VAT { get; set; }
        public bool Selected { get; set; }
    }
}
