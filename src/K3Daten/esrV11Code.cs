namespace K3Daten
{
    /// <summary>
    /// One payment record read from an ESR (V11) file: reference code, amount and value date as
    /// they stand in the fixed columns of the line.
    /// </summary>
    public class esrV11Code
    {
        public string esrCode { get; set; }
        public string Betrag { get; set; }
        public string Datum { get; set; }
    }
}
