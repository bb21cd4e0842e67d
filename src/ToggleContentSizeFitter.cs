/*
 * Once at start, turns the ContentSizeFitter on only when cell height times child count reaches
 * the parent's height, e.g. 100 × 5 = 500 ≥ 400.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(ContentSizeFitter))]
[RequireComponent(typeof(GridLayoutGroup))]
public class ToggleContentSizeFitter : MonoBehaviour {

    void Start() {
        GetComponent<ContentSizeFitter>().enabled = GetComponent<GridLayoutGroup>().cellSize.y * transform.childCount >= Mathf.Abs(transform.parent.GetComponent<RectTransform>().rect.height);
    }
}
