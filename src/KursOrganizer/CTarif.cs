namespace KursOrganizer
{
    /// <summary>
    /// Tariff definitions of the program.
    /// </summary>
    public class CTarif
    {
        /// <summary>
        /// Tariff kinds beyond those of tblMitgliedschaft.tarifArt, compared with it by number:
        /// staff expenses (personalaufwand).
        /// </summary>
        public enum kursTarifDefinition
        {
            personalaufwand = (int)K3Daten.tblMitgliedschaft.tarifArt.ownKindOfTarif + 1
        }
    }
}
