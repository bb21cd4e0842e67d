/*
 * Runs a cooldown button that awards free crystals. After Start, and after each collection, the
 * button is disabled and a coroutine counts down five minutes of Player time, updating the label
 * each second. When the countdown ends, the button becomes clickable, the timer hides and a
 * repeating pulse starts. Collecting grants 5 crystals with an earn animation, restarts the
 * cooldown and stops the pulse after its current cycle.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FreeCrystalsBox : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private TextMeshProUGUI timeLeft;
    [SerializeField] private GameObject timeContainer;
    private const int crystalsReward = 5;
    private DateTime endOfWaitTime;
    private readonly Vector3 pulseDistance = new Vector3(0, 10);

    private const float waitTimeInMinutes = 5;
    private const float pulseScale = 0.7f;
    private const float pulseTime = 1;

    /// <summary>
    /// Shifts the button 600 units along x on screens that CameraSettings reports as low-aspect.
    /// </summary>
    private readonly Vector2 smallScreenOffset = new Vector2(600, 0);
    private bool additionalWaitTime;

    private bool isBoxAnimationOn;
    private readonly WaitForSeconds updateFrequency = new WaitForSeconds(1);

    private void Start()
    {
        if (Singleton<CameraSettings>.Instance.IsScreenAspectLow())
        {
            button.GetComponent<RectTransform>().anchoredPosition += smallScreenOffset;
        }

        Reset();
    }

    /// <summary>
    /// Leaves the button disabled until the new countdown in UpdateTimeLeft finishes.
    /// </summary>
    private void Reset()
    {
        button.interactable = false;
        StartCoroutine(UpdateTimeLeft());
    }

    public void Collect()
    {
        Player.AddCrystals(crystalsReward, AnalyticsEvents.SourceOfCrystalEarnings.Box);
        Singleton<EarningsAnimatorManager>.Instance.PlayCurrencyEarnAnimation(crystalsReward,
                                        PositionsConverter.GetMousePosition(),
                                        CurrencyAnimType.Crystals,
                                        CanvasType.AboveUI);
        // Once set, the flag is never cleared, so every cooldown after the first collection starts
        // with an extra one-second wait.
        additionalWaitTime = true;
        Reset();
        StopBoxAnimation();
    }

    private IEnumerator UpdateTimeLeft()
    {
        if (additionalWaitTime) yield return updateFrequency;

        yield return null;
        timeContainer.SetActive(true);

        // The deadline is taken from Player.DateTimeUtcNow, so the countdown follows the game's
        // clock rather than the frame count.
        endOfWaitTime = Player.DateTimeUtcNow().AddMinutes(waitTimeInMinutes);

        while (endOfWaitTime > Player.DateTimeUtcNow())
        {
            // Remaining seconds, for example 299.4, are formatted as minutes and seconds, and the
            // text refreshes about once per second.
            timeLeft.text = DisplayedLeftTime.WithoutSquareBracketsOnlyMinutesAndSeconds
                ((float) (endOfWaitTime - Player.DateTimeUtcNow()).TotalSeconds);
            yield return updateFrequency;
        }

        timeLeft.text = string.Empty;
        button.interactable = true;
        timeContainer.SetActive(false);

        StartBoxAnimation();
    }

    private void StartBoxAnimation()
    {
        isBoxAnimationOn = true;
        BoxAnimation();
    }

    /// <summary>
    /// Each cycle scales to 0.7 and back over 2 s and nudges the button up 10 units and back.
    /// OnComplete starts the next cycle only while isBoxAnimationOn is true.
    /// </summary>
    private void BoxAnimation()
    {
        if (!isBoxAnimationOn) return;

        button.transform.DOScale(new Vector3(pulseScale, pulseScale), pulseTime).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear).OnComplete(BoxAnimation);
        button.transform.DOBlendableLocalMoveBy(pulseDistance, pulseTime).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
    }
    private void StopBoxAnimation()
    {
        // Only stops future cycles. A cycle already running finishes normally.
        isBoxAnimationOn = false;
    }
}
