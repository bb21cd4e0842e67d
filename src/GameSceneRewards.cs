using UnityEngine;

public static partial class GameScene
{
    static void RegisterRewardViews()
    {
    }

    static void BuildRewards(GameObject canvas)
    {
    }
}
