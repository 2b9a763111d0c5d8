namespace K3Daten
{
    /// <summary>
    /// Filter for the custom data sheets: by the company (group) of a person or by sheet name.
    /// </summary>
    public class filterCustomDataObject
    {
        public bool FilterByCompanyData { get; set; }
        public int PersonTNID { get; set; }
        public bool FilterBySheetName { get; set; }
        public string SheetName { get; set; }
    }
}
