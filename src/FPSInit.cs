using UnityEngine;

public class FPSInit : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // vSync is turned off, otherwise targetFrameRate would be ignored.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
    }

}
