namespace K3Daten
{
    /// <summary>
    /// What a contact may do on the web portal (tblTeilnehmer.RightsManagementStorage).
    /// </summary>
    public class RightsManagement
    {
        public bool HasModificationRights { get; set; }
        public bool AddPersons { get; set; }
        public bool BookingForSelfUsage { get; set; }
        public bool ManageInvoiceReceiverData { get; set; }
    }
}
