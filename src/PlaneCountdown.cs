/*
 * Counts down 3, 2, 1, one second each, then destroys its own GameObject.
 */
using System.Collections;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(RectTransform))]
public class PlaneCountdown : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI timeLeft;

    /// <summary>
    /// A single WaitForSeconds is reused for every tick.
    /// </summary>
    readonly WaitForSeconds updateFrequency = new WaitForSeconds(1f);

    int secondsLeft = 3;

    void Start()
    {
        StartCoroutine(Countdown());
    }

    IEnumerator Countdown()
    {
        while (secondsLeft > 0)
        {
            timeLeft.text = secondsLeft.ToString();
            secondsLeft--;

            yield return updateFrequency;
        }

        Destroy(this.gameObject);
    }
}
