using UnityEngine;

public static partial class GameScene
{
    static void RegisterFactoryViews()
    {
    }

    static void BuildFactory(GameObject canvas)
    {
    }
}
