/*
 * Converts between net, gross and VAT amounts at a percentage rate without rounding.
 * getCalculatedBruttoValue adds the VAT from getCalculatedUmsatzsteuerValue to the net amount, and
 * getCalculatedNettoValue reverses it. For example, 107.70 at 7.7 gives a net of 100 and 7.70 VAT.
 */
namespace KursOrganizer.classes
{
    /// <summary>
    /// Gross, net and VAT amounts; the VAT rate is a percentage (7.7 means 7.7 %).
    /// </summary>
    public static class BruttoNetto
    {
        public static decimal getCalculatedBruttoValue(decimal netto, decimal umsatzsteuer, CProperties properties)
        {
            return netto + getCalculatedUmsatzsteuerValue(netto, umsatzsteuer, properties);
        }

        public static decimal getCalculatedNettoValue(decimal brutto, decimal umsatzsteuer, CProperties properties)
        {
            return brutto / (1m + umsatzsteuer / 100m);
        }

        public static decimal getCalculatedUmsatzsteuerValue(decimal netto, decimal umsatzsteuer, CProperties properties)
        {
            return netto * umsatzsteuer / 100m;
        }
    }
}
