/*
 * Keeps a combo bonus for steady play. Each AddPercent adds 5% up to a cap, and a coroutine polls
 * every 0.05 s. It drains the timer image and resets the bonus to 0 once stepTime seconds pass
 * without an AddPercent. GetMultiplier turns the current percent into an earnings factor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class Combo : Singleton<Combo>
{
    [SerializeField] private Image timeLeft;
    [SerializeField] private TextMeshProUGUI percentText;

    /// <summary>
    /// Cap of 250 plus the combo upgrade, rounded, plus the bonus amount.
    /// </summary>
    private int maxPercent
    {
        get
        {
            return Convert.ToInt32(250 + Singleton<QuickUpgrades>.Instance.GetUpgrade(QuickUpgradeType.ComboMultiplier)) +
                   Singleton<Bonuses>.Instance.GetComboMultiplier();
        }
    }

    private float stepTime
    {
        // Seconds allowed between adds: 60 plus the combo-time upgrade.
        get { return 60 + Singleton<QuickUpgrades>.Instance.GetUpgrade(QuickUpgradeType.ComboTime); }
    }

    private int percent;
    private const int percentStep = 5;
    private readonly WaitForSeconds updateFrequency = new WaitForSeconds(0.05f);
    /// <summary>
    /// Starts at DateTime's default, so the first poll sees a huge gap and shows 0%.
    /// </summary>
    private DateTime percentWasAdded;

    private void Start()
    {
        StartCoroutine(UpdateTimeLeft());
    }

    public void AddPercent()
    {
        // The timer restarts even at the cap, so tapping keeps a maxed combo alive.
        percentWasAdded = Player.DateTimeUtcNow();

        if (percent >= maxPercent)
        {
            return;
        }

        percent += percentStep;
        UpdatePercent();
    }

    public void UpdatePercent()
    {
        percentText.text = (percent > 0 ? GetPercent().ToString() : "0") + "%";
    }

    private IEnumerator UpdateTimeLeft()
    {
        while (true)
        {
            float timeWithoutPlayerTaps = (float) (Player.DateTimeUtcNow() - percentWasAdded).TotalSeconds;
            // Image clamps fillAmount to 0..1, so a long idle gap shows an empty bar.
            timeLeft.fillAmount = 1 - timeWithoutPlayerTaps / stepTime;

            if (timeWithoutPlayerTaps >= stepTime)
            {
                percent = 0;
                UpdatePercent();
            }

            yield return updateFrequency;
        }
    }

    public float GetMultiplier()
    {
        // Float division, e.g. 50% gives 1.5.
        return 1 + (GetPercent() / 100);
    }

    private float GetPercent()
    {
        return percent > maxPercent ? maxPercent : percent;
    }
}
