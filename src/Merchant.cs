/*
 * Runs a merchant who shows up on screen now and then and offers to buy cars from the parking lot.
 * Start loads the saved schedule from the Player. It picks a first appearance time if none was
 * ever chosen, then starts a coroutine that checks once a minute. The animation is spawned only
 * when the time has passed, none is already on screen and enough cars are parked. Clicking it
 * opens MerchantPanel, and Hide clears the animation and schedules the next visit.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Saved state for the merchant. dateWasSelected tells Start whether nextDateTimeOfAppearance
/// already holds a chosen time.
/// </summary>
public class MerchantData {

    public DateTime nextDateTimeOfAppearance;
    public bool dateWasSelected;

}

public class Merchant : Singleton<Merchant> {

    /// <summary>
    /// Null whenever no animation is on screen. AnimationIsVisible relies on this, which is why
    /// DestroyAnimation sets it back to null after Destroy.
    /// </summary>
    GameObject merchantAnimation;


    public MerchantData data = new MerchantData();

    /// <summary>
    /// Read-only views of the saved data; changes are written into data itself, so they reach the
    /// player's save.
    /// </summary>
    DateTime nextDateTimeOfAppearance { get => data.nextDateTimeOfAppearance; }
    bool dateWasSelected { get => data.dateWasSelected; }


    const float minFrequencyInMinutesOfShowingMerchantInRealTime = 5;
    const float maxFrequencyInMinutesOfShowingMerchantInRealTime = 15;
    const float minutesToAddWhenNotEnoughCarsInRealTime = 1;
    int minCarParkings = 8;

    const float frequencyOfCheckingWhetherAnimationCanBeShown = 60;


    void Start() {
        // Swaps the default instance for the Player's saved one, so every later write through data
        // goes into the player's save.
        data = Singleton<Player>.Instance.merchantData;

        // A date is chosen only on the first run. Later runs keep the saved date even if it has
        // passed, so the merchant can appear at the first check.
        if (!dateWasSelected) {
            data.dateWasSelected = true;
            SetNextDateTimeOfAppearance(GetNextDateTimeOfAppearance());
        }

        StartCoroutine(ShowCoroutine());
    }

    IEnumerator ShowCoroutine() {
        while (true) {
            // The wait comes before the check, so the first chance to appear is 60 seconds after
            // Start.
            yield return new WaitForSeconds(frequencyOfCheckingWhetherAnimationCanBeShown);

            if (IsItTimeToDisplay() && !AnimationIsVisible() && IsEnoughParkingCars())
                ShowAnimation();
        }
    }

    bool IsEnoughParkingCars() {
        return Singleton<Parking>.Instance.data.parkingCars.Count >= minCarParkings;
    }

    void ShowAnimation() {
        merchantAnimation = Instantiate(Resources.Load("Animations/Mechant animation"), transform) as GameObject;
        // Every direct child of the spawned animation needs a Button, since each gets a ShowPanel
        // listener.
        foreach (Transform animation in merchantAnimation.transform)
            animation.gameObject.GetComponent<Button>().onClick.AddListener(ShowPanel);

        Singleton<Sounds>.Instance.PlaySound(SoundName.Merchant);
    }

    public bool AnimationIsVisible() {
        return merchantAnimation != null;
    }

    public void Hide() {
        DestroyAnimation();
        // Subtracting the position from itself sets it to zero, which undoes any shift made by
        // MoveAnimationToTheRight.
        transform.localPosition -= transform.localPosition;

        SetNextDateTimeOfAppearance(GetNextDateTimeOfAppearance());
    }

    bool IsItTimeToDisplay() {
        // True only once the player's game clock is strictly later than the saved appearance time.
        return nextDateTimeOfAppearance < Singleton<Player>.Instance.dateTime;
    }

    void SetNextDateTimeOfAppearance(DateTime dateTime) {
        data.nextDateTimeOfAppearance = dateTime;
        Singleton<Player>.Instance.SaveMerchant(data);
    }

    DateTime GetNextDateTimeOfAppearance() {
        DateTime dateTime = Singleton<Player>.Instance.dateTime;
        // Random.Range with floats returns a value from 5 to 15, which is scaled by the player's
        // acceleration. For example, a roll of 10 with acceleration 2 puts the next visit 20
        // minutes after the player's current dateTime.
        return dateTime.AddMinutes(UnityEngine.Random.Range(minFrequencyInMinutesOfShowingMerchantInRealTime, maxFrequencyInMinutesOfShowingMerchantInRealTime) * Singleton<Player>.Instance.acceleration);
    }


    public void ShowPanel() {
        try {
            // Skips the move and the open when the merchant panel is already up, so repeated
            // clicks do not shift the animation twice.
            if (!Singleton<PanelManager>.Instance.IsPanelVisible(Panel.Merchant)) {
                MoveAnimationToTheRight();
                Singleton<MerchantPanel>.Instance.ShowPanel();
            }
        } catch (Exception) {
            // Any exception while opening removes the animation and reports it as a known
            // parking-cars problem.
            DestroyAnimation();
            Singleton<ReportProblem>.Instance.ReportKnownProblem(Problem.ParkingCars);
        }
    }

    public void MoveAnimationToTheRight() {
        // With aspectDiffrence 0.5 the correction is 65 and the shift is 95 units. With 1 the
        // correction is 0 and the shift is the full 160.
        float aspectDiffrence = (1f - Singleton<TransformWorldPositionToRectTransformPosition>.Instance.aspectDiffrence) * 130;
        transform.localPosition += new Vector3(160f - aspectDiffrence, 0, 0);
    }

    public void OnCarWasRemoved() {
        if (!IsEnoughParkingCars() && AnimationIsVisible()) {
            DestroyAnimation();
            // Pushes the appearance time one minute (times acceleration) past its old value. The
            // visit stays due, so it can return once enough cars are parked again.
            SetNextDateTimeOfAppearance(nextDateTimeOfAppearance.AddMinutes(minutesToAddWhenNotEnoughCarsInRealTime * Singleton<Player>.Instance.acceleration));
        }
    }

    void DestroyAnimation() {
        Destroy(merchantAnimation);
        merchantAnimation = null;
    }
}
