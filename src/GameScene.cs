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
        // Objects start in the order they are made: the menus measure the screen that the
        // camera settings set, the car bodies on the line need Bonuses and Tasks, and the
        // scientists need Production's cars. CameraSettings moves the camera's parent on wide
        // screens, and the zoom buttons call it.
        var camera = new GameObject("Main Camera");
        camera.transform.SetParent(new GameObject("Camera").transform);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var cameraSettings = camera.AddComponent<CameraSettings>();
        AddButton(canvas, "Zoom in button", cameraSettings.ZoomIn);
        AddButton(canvas, "Zoom out button", cameraSettings.ZoomOut);
        BuildMenus(canvas);
        BuildRewards(canvas);
        BuildFactory(canvas);
        BuildScientists();
    }

    /// <summary>
    /// A child object of that name, made if it isn't there.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        return parent.transform.Find(name).gameObject;
    }
}
