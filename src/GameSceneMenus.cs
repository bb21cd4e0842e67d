using UnityEngine;

public static partial class GameScene
{
    static void RegisterMenuViews()
    {
    }

    static void BuildMenus(GameObject canvas)
    {
    }
}
