using System;
using UnityEngine;

/// <summary>
/// Icon shown next to quick upgrades of one type.
/// </summary>
[Serializable]
public class UpgradeSprite
{
    public QuickUpgradeType upgrade;
    public Sprite sprite;
}
