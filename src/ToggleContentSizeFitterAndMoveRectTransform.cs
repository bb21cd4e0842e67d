/*
 * One frame after start, checks whether the vertical list's children fill the parent's height. If
 * they do, the ContentSizeFitter is turned on. If they do not, the list is pinned to the parent's
 * top centre instead.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(ContentSizeFitter))]
[RequireComponent(typeof(VerticalLayoutGroup))]
public class ToggleContentSizeFitterAndMoveRectTransform : MonoBehaviour {
    public bool contentSizeFitterEnabled = false;

    void Start() {
        StartCoroutine(ToggleAndMove());
    }

    IEnumerator ToggleAndMove() {
        // Waits one frame so the children have their layout sizes before they are measured.
        yield return null;
        var isPageFull = IsPageFull();
        // The public flag keeps the fitter on even when the content fits.
        GetComponent<ContentSizeFitter>().enabled = isPageFull || contentSizeFitterEnabled;
        if (!isPageFull) {
            MoveRectTransformToTop(GetComponent<RectTransform>());
        }
    }

    bool IsPageFull() {
        var layoutGroupSpacing = GetComponent<VerticalLayoutGroup>().spacing;
        var sumOfElementsHeight = 0f;
        foreach (Transform child in transform) {
            // Spacing is added once per child, including after the last one.
            sumOfElementsHeight += child.GetComponent<RectTransform>().sizeDelta.y;
            sumOfElementsHeight += layoutGroupSpacing;
        }

        return transform.parent.GetComponent<RectTransform>().rect.height <= sumOfElementsHeight;
    }

    /// <summary>
    /// Anchors and pivot at top centre make a short list sit at the parent's top.
    /// </summary>
    void MoveRectTransformToTop(RectTransform rectTransform) {
        var position = new Vector2(0.5f, 1);
        rectTransform.anchorMin = position;
        rectTransform.anchorMax = position;
        rectTransform.pivot = position;
    }

}
