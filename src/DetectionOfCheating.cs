/*
 * Counts signs that the device clock was changed. One check finds the last two recorded start or
 * resume times running backwards; the other finds the device time more than 70 minutes off the
 * server's. Each sign adds 1 to the count. Once the count reaches 3, both checks stop and the
 * result is sent to the server, with a flag recording whether that upload failed.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class DetectionOfCheating : MonoBehaviour
{
    private DetectionOfCheatingData data;
    private const int minutesOfMargin = 70;
    private const int numberOfTimesPlayerCanBeCaughtCheatingBeforeItIsSavedOnServer = 3;

    private void Start()
    {
    }

    private void TryToCheckAreDatesInCorrectOrder()
    {
        if (!WasCheatingDetectedSeveralTimes())
        {
            // Keeps only the last two dates; a count of 1 or 0 adds nothing.
            while (data.datesWhenGameStartedOrResumed.Count > 2)
            {
                data.datesWhenGameStartedOrResumed.RemoveAt(0);
            }

            if (data.datesWhenGameStartedOrResumed.Count == 2)
            {
                // Counts when the newer date is earlier, e.g. 10:00 followed by 09:30.
                data.cheatingWasDetected += data.datesWhenGameStartedOrResumed[1] < data.datesWhenGameStartedOrResumed[0] ? 1 : 0;

                if (WasCheatingDetectedSeveralTimes())
                {
                    SaveDetectionOfCheatingOnline();
                }
            }

            Singleton<Player>.Instance.SaveDetectionOfCheating(data);
        }
    }

    private void SaveDetectionOfCheatingOnline()
    {
        // Success clears the not-saved flag; failure sets it.
        Singleton<ApiManager>.Instance.SaveDetectionOfCheating(() => { data.detectionOfCheatingWasNotSavedOnline = false; }, () => { data.detectionOfCheatingWasNotSavedOnline = true; });
    }

    private void TryToCheckServerTime(bool tryToGetSavedDateTime = false)
    {
        if (!WasCheatingDetectedSeveralTimes())
        {
            // Uses the server time ApiManager already holds when asked and available, and requests
            // a fresh one otherwise.
            if (tryToGetSavedDateTime && Singleton<ApiManager>.Instance.serverDateTime != null)
            {
                TryToCheckServerTime(Singleton<ApiManager>.Instance.serverDateTime.Value);
            }
            else
            {
                Singleton<ApiManager>.Instance.GetTime(time =>
                    {
                        // The response JSON's datetime string is parsed by ParseDateTime.
                        var serverDateTime = JsonConvert.DeserializeObject <ServerDateTime>(time.ToString(Formatting.None));
                        var dateTime = ParseDateTime.GetDate(serverDateTime.datetime);
                        TryToCheckServerTime(dateTime);
                    });
            }
        }
    }

    private void TryToCheckServerTime(DateTime dateTime)
    {
        // Counts a gap over 70 minutes in either direction, e.g. device 12:00 UTC against server
        // 13:15 is 75 minutes.
        data.cheatingWasDetected += Math.Abs(DateTime.UtcNow.Subtract(dateTime).TotalMinutes) > minutesOfMargin ? 1 : 0;

        // Saves to Player only once the count reaches the limit.
        if (WasCheatingDetectedSeveralTimes())
        {
            SaveDetectionOfCheatingOnline();
            Singleton<Player>.Instance.SaveDetectionOfCheating(data);
        }
    }

    void OnApplicationPause(bool isPaused)
    {
    }

    private bool WasCheatingDetectedSeveralTimes()
    {
        return data.cheatingWasDetected >= numberOfTimesPlayerCanBeCaughtCheatingBeforeItIsSavedOnServer;
    }
}
