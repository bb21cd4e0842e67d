/*
 * Runs a rewarded speed-up button that appears after two minutes of play and, when used, sets
 * OfflineIncomeManager.timeScale to 2 for 300 seconds. Start either shows the pulsing button at
 * once or waits out the rest of the two minutes. Accelerate swaps the button for a countdown, and
 * UpdateCoroutine restores scale 1, the button and the pulse when time runs out.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using System;
using UnityEngine;

public class ExpressLine : Singleton<ExpressLine>
{
    [SerializeField]
    private GameObject button;
    [SerializeField]
    private GameObject counter;
    [SerializeField]
    private TextMeshProUGUI timeLeftText;
    private const float updateTime = 1.0f;
    private WaitForSeconds updateFrequency = new WaitForSeconds(updateTime);
    private bool isPulseAnimationOn;
    private int speedMultiplier = 2;

    //-------pulse animation weights
    private const float pulseScale = 0.625f;
    private const float pulseTime = 0.75f;

    private const float delayAfterRegistrationInMinutes = 2.0f;

    private float timeEffectInSeconds = 300.0f;

    //-------ui position weights
    private readonly Vector3 smallScreenOffset = new Vector3(0f, 150f, 0f);

    private void Start()
    {
        // On low-aspect screens, both the button and the countdown move up 150 units.
        if (Singleton<CameraSettings>.Instance.IsScreenAspectLow())
        {
            RectTransform buttonRectTransform = button.GetComponent<RectTransform>();
            buttonRectTransform.position += smallScreenOffset;

            RectTransform counterRT = counter.GetComponent<RectTransform>();
            counterRT.position += smallScreenOffset;
        }

        if (CanShowButton())
        {
            StartBoxAnimation();
            return;
        }

        button.gameObject.SetActive(false);
        StartCoroutine(ShowButtonWithDelay());
    }

    private IEnumerator ShowButtonWithDelay()
    {
        // Waits only the remaining part of two minutes: with 45 seconds played, the delay is 75
        // seconds.
        double delay = (new TimeSpan(0, (int)delayAfterRegistrationInMinutes, 0)
            - SaveGame.GetTimePlayed()).TotalSeconds; // how long the user has been playing

        yield return new WaitForSeconds((float)delay);
        button.gameObject.SetActive(true);
        StartBoxAnimation();
    }

    private bool CanShowButton()
    {
        return SaveGame.GetTimePlayed().TotalMinutes >= delayAfterRegistrationInMinutes;
    }

    public void Accelerate()
    {
        // Global static state: the speed-up ends when the countdown finishes or the scene unloads.
        OfflineIncomeManager.timeScale = speedMultiplier;
        button.gameObject.SetActive(false);
        counter.gameObject.SetActive(true);
        StartCoroutine(UpdateCoroutine());
        StopBoxAnimation();
    }

    private IEnumerator UpdateCoroutine()
    {
        float timeLeft = timeEffectInSeconds;

        // The text updates after each decrement, so it starts at "4:59" and last reads "0:00"; the
        // loop ends one second after that.
        while (timeLeft > 0f)
        {
            timeLeft -= updateTime;
            timeLeftText.text = DisplayedLeftTime.WithoutSquareBracketsOnlyMinutesAndSeconds(timeLeft);
            yield return updateFrequency;
        }

        button.gameObject.SetActive(true);
        counter.gameObject.SetActive(false);
        OfflineIncomeManager.timeScale = 1;
        StartBoxAnimation();
    }

    private void OnDestroy()
    {
        // Restores normal speed if the object goes away mid-countdown, since the static scale
        // would otherwise stay at 2.
        OfflineIncomeManager.timeScale = 1;
    }

    private void BoxAnimation()
    {
        if (!isPulseAnimationOn)
            return;

        // One cycle shrinks to 0.625 and back over 1.5 seconds, then OnComplete calls BoxAnimation
        // again. Clearing the flag lets the current cycle finish and prevents the next.
        button.transform.DOScale(new Vector3(pulseScale, pulseScale), pulseTime).SetLoops(2, LoopType.Yoyo).OnComplete(BoxAnimation)
            .SetEase(Ease.Linear);
    }

    private void StartBoxAnimation()
    {
        isPulseAnimationOn = true;
        BoxAnimation();
    }

    private void StopBoxAnimation()
    {
        isPulseAnimationOn = false;
    }
}
