namespace K3Daten
{
    /// <summary>
    /// Outcome of comparing stored participant data with newly entered data.
    /// </summary>
    public enum datenStatus
    {
        keineDatenVorhanden,
        datenIdentisch,
        datenUnterschiedlich,
        adressdatenFehlen,
        bankDatenFehlen
    }

    /// <summary>
    /// Billing currency of the ESR payment slips.
    /// </summary>
    public enum Waehrung
    {
        _Franken,
        firs
    }

    /// <summary>
    /// What a web content validation code is made for.
    /// </summary>
    public enum validationSource
    {
        Contract,
        Product,
        Webinar,
        WebshopVideo
    }

    /// <summary>
    /// Role of a course in a split into segments.
    /// </summary>
    public enum SplitStatusCourse
    {
        NotConfigured,
        SplitCourse,
        Subcourse
    }

    /// <summary>
    /// Number range of a credit note.
    /// </summary>
    public enum gutschriftsChooser
    {
        NurKundengutschriften,
        Gutschrift = NurKundengutschriften,
        Personalabrechnung
    }
}
