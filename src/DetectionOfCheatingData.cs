/*
 * Saved state of clock-change detection: the count of detections, whether reporting to the server
 * failed, and recent start or resume times.
 */
using System;
using System.Collections.Generic;

public class DetectionOfCheatingData
{
    public int cheatingWasDetected;
    public bool detectionOfCheatingWasNotSavedOnline;

    /// <summary>
    /// Starts empty; the order check trims it to the last two entries.
    /// </summary>
    public List<DateTime> datesWhenGameStartedOrResumed = new List<DateTime>();
}
