namespace K3
{
    /// <summary>
    /// Named by BookingMethods.DiscountCards.cs only in `using static`; no member is used.
    /// </summary>
    public static class constants
    {
    }
}
