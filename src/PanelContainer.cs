/*
 * Per-panel record that pairs a panel type with its objects, scroll view, remembered scroll
 * position and refresh and close callbacks.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelContainer
{
    public Panel type;
    public PanelGameObjectsContainer panelGameObjectsContainer;
    public ScrollRect scrollRect;
    /// <summary>
    /// 1 is the top of a ScrollRect's vertical range.
    /// </summary>
    public float verticalNormalizedPosition = 1f;

    public UnityAction<GameObject> refreshPanel;
    public UnityAction<GameObject> refreshInformationInPanel;
    public UnityAction onClosePanel;
}
