using UnityEngine;

/// <summary>
/// Hides with a CanvasGroup at alpha 0 that takes no clicks, and shows again by destroying it. Hide
/// is meant to be paired with Show, since each Hide adds another group.
/// </summary>
public class ShowHideGameObject : Singleton<ShowHideGameObject>
{
    public void HideGameObject(GameObject gameObject)
    {
        CanvasGroup panelCanvasGroup = gameObject.AddComponent<CanvasGroup>();
        panelCanvasGroup.alpha = 0;
        panelCanvasGroup.interactable = false;
        panelCanvasGroup.blocksRaycasts = false;
    }


    public void ShowGameObject(GameObject gameObject)
    {
        Destroy(gameObject.GetComponent<CanvasGroup>());
    }
}
