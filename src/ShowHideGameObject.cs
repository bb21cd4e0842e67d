using UnityEngine;

/// <summary>
/// Hides with a CanvasGroup at alpha 0 and shows again by destroying it. Hide is meant to be paired
/// with Show, since each Hide adds another group.
/// </summary>
public class ShowHideGameObject : Singleton<ShowHideGameObject>
{
    public void HideGameObject(GameObject gameObject)
    {
        CanvasGroup panelCanvasGroup = gameObject.AddComponent<CanvasGroup>();
        panelCanvasGroup.alpha = 0;
    }


    public void ShowGameObject(GameObject gameObject)
    {
        Destroy(gameObject.GetComponent<CanvasGroup>());
    }
}
