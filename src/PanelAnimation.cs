/*
 * Slides a panel and its background together from off-screen to their resting anchored position,
 * then runs an optional callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PanelAnimation : Singleton<PanelAnimation>
{
    public float distance = 1200f;
    public float speed = 2.3f;

    public IEnumerator Animation(GameObject panelBackground, GameObject panel, Direction? direction, UnityAction onFinished = null)
    {
        RectTransform panelBackgroundRectTransform = panelBackground.GetComponent<RectTransform>();
        RectTransform panelRectTransform = panel.GetComponent<RectTransform>();

        bool isLeftOrRightDirection = (direction == Direction.Left && direction != null || direction == Direction.Right && direction != null);

        float animationDistance = distance;
        // Vertical slides use half the distance, e.g. 600 instead of 1200.
        if (!isLeftOrRightDirection) animationDistance /= 2f;

        if (isLeftOrRightDirection)
        {
            // Left starts at x = -1200 and Right at x = +1200; the end x is 0 either way because
            // endPosition adds the opposite offset, and y stays as it was.
            panelBackgroundRectTransform.anchoredPosition = panelRectTransform.anchoredPosition = new Vector2(((direction == Direction.Left && direction != null) ? -1 : 1) * animationDistance, panelRectTransform.anchoredPosition.y);
        }
        else
        {
            // Any other direction, or null, starts 600 below and rises to y = 0, with x unchanged.
            panelBackgroundRectTransform.anchoredPosition = panelRectTransform.anchoredPosition = new Vector2(panelRectTransform.anchoredPosition.x, -animationDistance);
        }

        var startPosition = panelRectTransform.anchoredPosition;
        var endPosition = panelRectTransform.anchoredPosition + (isLeftOrRightDirection ? new Vector2(((direction == Direction.Left && direction != null) ? 1 : -1) * animationDistance, 0) : new Vector2(0, animationDistance));
        float t = 0f;

        while (t <= 1f)
        {
            // A destroyed panel compares equal to null in Unity, so the slide stops here without
            // calling onFinished.
            if(WasPanelClosed(panelRectTransform)) yield break;
            panelBackgroundRectTransform.anchoredPosition = panelRectTransform.anchoredPosition = Vector2.Lerp(startPosition, endPosition, t);
            yield return null;

            // With speed 2.3, t passes 1 after about 0.43 seconds of frames.
            t += Time.deltaTime * speed;
        }

        // Snaps to the end because the last lerp step ran with t below 1.
        if(!WasPanelClosed(panelRectTransform)) panelBackgroundRectTransform.anchoredPosition = panelRectTransform.anchoredPosition = endPosition;
        onFinished?.Invoke();
    }

    private bool WasPanelClosed(RectTransform panelRectTransform)
    {
        return panelRectTransform == null;
    }
}
