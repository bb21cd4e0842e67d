/*
 * Sets the screen to never sleep once at Start, so the device does not dim or lock while the game
 * runs.
 */
using UnityEngine;

public class DisableLockingScreen : MonoBehaviour
{
    void Start ()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
}
