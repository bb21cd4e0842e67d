/*
 * Declares an empty Singleton<MapPanel> component with no members of its own.
 */
using UnityEngine;

public class MapPanel : Singleton<MapPanel>
{
}
