namespace K3Daten
{
    /// <summary>
    /// The address, contact and bank data of a registration made on the web.
    /// </summary>
    public class webanmeldung
    {
        public string Strasse { get; set; }
        public string Hausnummer { get; set; }
        public string PLZ { get; set; }
        public string Wohnort { get; set; }
        public string Landeskennzeichen { get; set; }
        public string Telefon { get; set; }
        public string Telefon2 { get; set; }
        public string Handy { get; set; }
        public string Email { get; set; }
        public string Krankenkasse { get; set; }
        public string Konto { get; set; }
        public string Blz { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }
    }
}
