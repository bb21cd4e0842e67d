namespace AnalyticsEvents
{
    /// <summary>
    /// Where the crystals a player receives come from.
    /// </summary>
    public enum SourceOfCrystalEarnings
    {
        Achievements,
        Ad,
        Bought,
        Box,
        DailyLogin,
        DownloadOurGame,
        GreatOffer,
        Notification,
        PowerUp,
        Prestige,
        RedeemCode,
        RefundFromApi,
        Tasks,
        Testing
    }
}
