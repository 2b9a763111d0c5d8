namespace K3.MarketingTool
{
    /// <summary>
    /// What a stored marketing filter applies to.
    /// </summary>
    public enum FilterType
    {
        Vouchers
    }
}
