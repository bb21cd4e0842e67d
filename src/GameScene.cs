using UnityEngine;

/// <summary>
/// The Game scene: the factory and its managers, with what the inspector sets on them.
/// </summary>
public static class GameScene
{
    public static void Build()
    {
        new GameObject("Canvas");
    }
}
