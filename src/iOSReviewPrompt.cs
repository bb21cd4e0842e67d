/*
 * Records the first day it ran in PlayerPrefs and, on later starts, counts whole days since then.
 * When that count is positive and even, Start launches the prompt coroutine with the configured
 * delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class iOSReviewPrompt : MonoBehaviour {
    private const string PlayerPrefsStartedReviewKey = "iOSReviewPrompt.StartedShowingISODate";

    /// <summary>
    /// Defaults to 120 seconds.
    /// </summary>
    [Tooltip("Delay before showing the review prompt. Avoid showing the prompt immediately so that users are more engaged when it pops up.")]
    [SerializeField] private uint ShowReviewPromptAfterSeconds = 60*2;

    void Start()
    {
        int daysSinceInitialReviewPrompt = GetDaysSinceStartedShowingPrompt();

        // Day 0 (the first run) and odd days are skipped: days 1, 2, 3 and 4 give no, yes, no and
        // yes.
        if (daysSinceInitialReviewPrompt > 0 && daysSinceInitialReviewPrompt % 2 == 0)
            StartCoroutine(ShowiOSReviewPrompt(ShowReviewPromptAfterSeconds));
    }

    IEnumerator ShowiOSReviewPrompt(uint afterSeconds)
    {
        yield return null;
    }

    int GetDaysSinceStartedShowingPrompt()
    {
        string initialPlayDateStr;

        if (PlayerPrefs.HasKey(PlayerPrefsStartedReviewKey))
        {
            // Retrieve the date when we first started showing the prompt.
            initialPlayDateStr = PlayerPrefs.GetString(PlayerPrefsStartedReviewKey);
        }
        else
        {
            // First time showing the prompt, record today as the date.
            initialPlayDateStr = System.DateTime.UtcNow.ToString("o");
            // The date is saved at once in round-trip "o" format, so RoundtripKind parsing
            // restores it as UTC for the subtraction below.
            PlayerPrefs.SetString(PlayerPrefsStartedReviewKey, initialPlayDateStr);
            PlayerPrefs.Save();
        }

        DateTime initialPlayDate;

        // An unparsable stored value counts as 0 days, so no prompt starts.
        if (!DateTime.TryParse(initialPlayDateStr, null, System.Globalization.DateTimeStyles.RoundtripKind, out initialPlayDate))
            return 0;

        TimeSpan timeSinceFirstReviewPromptWasShown = System.DateTime.UtcNow - initialPlayDate;

        // Days truncates, so 47 hours since the first run counts as 1.
        return timeSinceFirstReviewPromptWasShown.Days;
    }
}
