namespace K3Daten
{
    /// <summary>
    /// Maps a contact detail of a participant (method and value) to the price whose name it
    /// selects.
    /// </summary>
    public class contactInformationPriceMapper
    {
        public string ContactMethod { get; set; }
        public string contactValue { get; set; }
        public string selectedPriceName { get; set; }
    }
}
