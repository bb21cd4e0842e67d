/// <summary>
/// State of one daily login reward. A new reward waits (WillCollect) until its time comes;
/// CantCollectYet is the imported name for the same state.
/// </summary>
public enum RewardState
{
    WillCollect,
    CantCollectYet = WillCollect,
    CanCollect,
    Collected
}
