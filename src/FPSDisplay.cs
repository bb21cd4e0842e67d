/*
 * Shows a smoothed frame rate in a UI Text found on fpsPlaceholder in Start. The text is rewritten
 * every tenth frame, either from the latest smoothed value or from a running average.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{
    private float deltaTime = 0.0f;
    public GameObject fpsPlaceholder;

    string text;
    Text fpsText;

    float fps;
    bool AVERAGING_MODE;
    long summaryCount = 0;
    double summaryFPS = 0;

    // Update is called once per frame
    void Update()
    {

        // Exponential smoothing with factor 0.1. Example: deltaTime 0.020 and a 0.030 s frame give
        // 0.021, so fps ≈ 47.6.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        fps = 1.0f / deltaTime;

        summaryCount++;

        if (AVERAGING_MODE && deltaTime != 0)
        {
            summaryFPS += fps;
        }

        // Updating the text only on every tenth frame keeps the number readable and cuts UI
        // rebuilds.
        if (summaryCount % 10 == 0)
        {
            if (AVERAGING_MODE)
            {
                text = string.Format("{0:0.0} fps", summaryFPS / summaryCount);
            }
            else
            {
                text = string.Format("{0:0.0} fps", fps);
            }

            fpsText.text = text;
        }
    }

    private void Start()
    {
        fpsText = fpsPlaceholder.GetComponent<Text>();
    }

}
