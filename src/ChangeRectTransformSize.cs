/*
 * Widens or narrows a RectTransform by the camera's aspect factor, keeping its height.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(RectTransform))]
public class ChangeRectTransformSize : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(TryToChangeWidth());
    }

    private IEnumerator TryToChangeWidth()
    {
        // Waits one frame before reading sizeDelta, then applies the factor once.
        yield return null;

        var rectTransform = GetComponent<RectTransform>();
        var width = rectTransform.sizeDelta.x * CameraSettings.GetAspectAbsoluteRange();

        rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);
    }
}
