using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// The extra prices of a product or tariff as kept in JSON.
    /// </summary>
    public class AdditionalPricesPerProducts
    {
        public List<PreisDetailsOnTarifsAndProducts> PricesList { get; set; } = new List<PreisDetailsOnTarifsAndProducts>();
    }
}
