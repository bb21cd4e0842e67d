using UnityEngine;

/// <summary>
/// The objects one shown panel is made of. A struct, so a new PanelContainer already holds one;
/// a panel without a background or content leaves that field null.
/// </summary>
public struct PanelGameObjectsContainer
{
    public GameObject backgroundBehindPanel;
    public GameObject panelBackground;
    public GameObject panel;
}
