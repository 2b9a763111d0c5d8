namespace K3Daten
{
    public static class Replication
    {
        /// <summary>
        /// Queues a new instalment (its repGuid) for replication, in the instalment's session.
        /// </summary>
        public static void setCashReplikation(tblCashTermine cash)
        {
            HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblCashTermine, replikationsStatus.repStatus.created, cash.repGuid, cash.Session, null);
        }
    }
}
