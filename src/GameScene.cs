using UnityEngine;

/// <summary>
/// The Game scene: the factory and its managers, with what the inspector sets on them, and the
/// views (prefabs) its code loads from Resources.
/// </summary>
public static partial class GameScene
{
    public static void RegisterViews()
    {
        RegisterMenuViews();
        RegisterFactoryViews();
        RegisterRewardViews();
    }

    public static void Build()
    {
        var canvas = new GameObject("Canvas");
        new GameObject("SaveGame").AddComponent<SaveGame>();
        BuildMenus(canvas);
        BuildFactory(canvas);
        BuildRewards(canvas);
    }

    /// <summary>
    /// A child object of that name, made if it isn't there.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        return parent.transform.Find(name).gameObject;
    }
}
