/*
 * One second after start, if the API holds a token, fetches a refund record for the player and
 * applies it to the local game. The JSON is parsed into RefundJSON. ApplyRefund then sets the
 * company name if one is present, adds money and crystals with their payment animations
 * suppressed, and raises prestige only upward. It then completes research for the first cars and
 * builds and upgrades stands, the parking and the storehouse to the refunded building level.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Field names match the JSON keys because JsonUtility maps by field name. nick, fans and
/// created_at are not read in this file.
/// </summary>
public class RefundJSON
{
    public string nick;
    public string company_name;
    public long money;
    public long crystals;
    public long fans;
    public int prestige_level;
    public int highest_car_researched;
    public int highest_building_lvl;
    public string created_at;
}

public class RefundFromApi : MonoBehaviour
{
    #region Unity Methods
    private void Start()
    {
        StartCoroutine(StartWithDelay(1f));
    }
    #endregion

    #region Private Methods
    IEnumerator StartWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (ApiManager.Instance.HasToken())
        {
            ApiManager.Instance.GetRefund(delegate (JObject refund)
            {
                // The JObject is turned back into text so that JsonUtility can fill the plain
                // class.
                RefundJSON refundJSON = JsonUtility.FromJson<RefundJSON>(refund.ToString());
                ApplyRefund(refundJSON);
            });
        }
    }

    private void ApplyRefund(RefundJSON refund)
    {
        if (!string.IsNullOrEmpty(refund.company_name))
        {
            Player.Instance.company = refund.company_name;
            SaveGame.SaveString("company", refund.company_name, false);
        }

        // DoNotShowNextAnimation is called once before each of the two payments.
        PaymentAnimation.Instance.DoNotShowNextAnimation();
        Player.AddMoney(refund.money);

        PaymentAnimation.Instance.DoNotShowNextAnimation();
        Player.AddCrystals(refund.crystals, AnalyticsEvents.SourceOfCrystalEarnings.RefundFromApi);

        // Prestige is only ever raised here; a lower refunded level is ignored.
        if (Player.Instance.prestige < refund.prestige_level)
        {
            Player.SetPrestige(refund.prestige_level);
        }

        // Completes development for car indices 0 to highest_car_researched - 1; for example, 3
        // gives 0, 1 and 2.
        for (int i = 0; i < refund.highest_car_researched; i++)
        {
            StartCoroutine(Production.Instance.EndDevelopmentCoroutine(i, 0));
        }

        ApplyRefundForBuildings(refund);
    }

    private void ApplyRefundForBuildings(RefundJSON refund)
    {
        // A refunded level of 0 or less leaves all buildings unchanged.
        if (refund.highest_building_lvl >= 1)
        {
            var secondsWhenSoundsAreNotPlayed = 2;
            // Sounds are muted for 2 s while the many build and upgrade calls run.
            StartCoroutine(Sounds.Instance.DisableSoundsForATime(secondsWhenSoundsAreNotPlayed));

            foreach (Stand stand in ProductionController.Instance.stands)
            {
                // Stands still Available or Hidden are built before the upgrade loop runs on them.
                if (stand.state.Equals(StandState.Available) || stand.state.Equals(StandState.Hidden))
                {
                    stand.BuildingCompleted();
                }

                // Repeats until the stand reaches the refunded level or is at its max level.
                while (stand.level < refund.highest_building_lvl && !stand.IsAtMaxLevel())
                {
                    stand.UpgradingCompleted();
                }
            }

            // Appearance updates are paused during the parking upgrades and applied once at the
            // end.
            Parking.Instance.appearance.updateAppearance = false;

            while (Parking.Instance.level < refund.highest_building_lvl && !Parking.Instance.IsAtMaxLevel())
            {
                Parking.Instance.UpgradingCompleted();
            }

            Parking.Instance.appearance.updateAppearance = true;
            Parking.Instance.appearance.UpdateAppearance();

            while (Storehouse.Instance.level < refund.highest_building_lvl && !Storehouse.Instance.IsAtMaxLevel())
            {
                Storehouse.Instance.UpgradingCompleted();
            }
        }
    }
    #endregion
}
