/*
 * Shows the parking's graphics and upgrade UI. It picks a graphics prefab from the parking level
 * and builds the timer, with a crystal skip button and an ad-based reduce button, while an upgrade
 * runs. It also toggles the capacity label and the parking-full label. Parking calls
 * OnStartUpgrading, OnFinishUpgrading and the label updates, and this class reads Parking's data
 * back and writes the skip price into parking.skipCrystalsMaxPrice and parking.payButton.
 */
using System;
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

public class ParkingAppearance : MonoBehaviour
{
    public GameObject upgradeButton;
    public GameObject graphicsContainer;
    public Parking parking;
    public GameObject timer;
    public GameObject parkingIsFull;
    public TextMeshProUGUI numberOfCarsAndParkingCapacity;
    public ParkingProgressbar parkingProgressbar;
    public GameObject upgradingContainer;
    public GameObject carsContainer;

    [HideInInspector]
    public GameObject timerContainer;

    [HideInInspector]
    public int appearanceLevel;

    Text timeLeft;
    TextMeshProUGUI skipCrystalsButtonText;

    [HideInInspector]
    public bool updateAppearance = true;
    float updateFrequency = 1f;

    void Start()
    {
        StartCoroutine(UpdateAppearanceInNextFrame());
    }

    /// <summary>
    /// Applies the appearance one frame after Start instead of in Start itself.
    /// </summary>
    IEnumerator UpdateAppearanceInNextFrame()
    {
        yield return null;
        UpdateAppearance();
    }

    public void UpdateAppearance()
    {
        if (!updateAppearance)
        {
            return;
        }

        // The graphics are rebuilt only when the computed appearance level changes. Any single
        // existing child is destroyed first, then the prefab named after that level is loaded from
        // Resources.
        int appearanceLevel = GetParkingAppearanceLevel(parking.level + 1);

        if (this.appearanceLevel != appearanceLevel)
        {
            this.appearanceLevel = appearanceLevel;

            if (graphicsContainer.transform.childCount == 1)
            {
                Destroy(graphicsContainer.transform.GetChild(0).gameObject);
            }

            GameObject appearance = (GameObject)Resources.Load("Sprites/Parking/Containers/" + appearanceLevel);
            Instantiate(appearance, graphicsContainer.transform);
        }

        upgradeButton.SetActive(true);
    }

    public void ShowProgressbar()
    {
        parkingProgressbar.gameObject.SetActive(true);
    }

    public void HideProgressbar()
    {
        parkingProgressbar.SetValue(0);
        parkingProgressbar.gameObject.SetActive(false);
    }

    public void SetProgressbarValue(float percentPassed)
    {
        parkingProgressbar.SetValue(percentPassed);
    }

    /// <summary>
    /// Levels below 5 map to themselves, and from 5 on every two levels share one appearance. For
    /// example, level 11 gives 5 + 6 / 2 = 8, and levels 31 and 32 both give 18.
    /// </summary>
    public int GetParkingAppearanceLevel(int level)
    {
        int firstLevelOfSharedAppearances = 5;

        if (level < firstLevelOfSharedAppearances)
        {
            return level;
        }

        return firstLevelOfSharedAppearances + (level - firstLevelOfSharedAppearances) / 2;
    }

    internal IEnumerator UpdateUpgradingUI()
    {
        upgradeButton.SetActive(false);
        InstantiateTimer();
        UpdateUpgradingTimeLeft();
        // The first refresh comes after half an interval. Later ones come every updateFrequency
        // seconds until the elapsed time reaches the total.
        yield return new WaitForSeconds(updateFrequency / 2);

        while (parking.upgradingTimePassed < parking.upgradingTimeInSeconds)
        {
            UpdateUpgradingTimeLeft();
            SetSkipCrystalsButtonText(parking.upgradingTimePassed / parking.upgradingTimeInSeconds);

            yield return new WaitForSeconds(updateFrequency);
        }
    }

    public void UpdateUpgradingTimeLeft()
    {
        float timeLeft = parking.upgradingTimeInSeconds - parking.upgradingTimePassed;

        // timeLeft stays null until InstantiateTimer runs, so calls made before that point are
        // ignored.
        if (this.timeLeft != null)
        {
            this.timeLeft.text = DisplayedLeftTime.WithoutSquareBrackets(timeLeft);
        }
    }

    void InstantiateTimer()
    {
        timerContainer = (GameObject)Instantiate(Resources.Load("Build or upgrade timer"), timer.transform);

        TextMeshProUGUI title = timerContainer.transform.Find("Frame/In progress").GetComponent<TextMeshProUGUI>();
        title.text = I2.Loc.LocalizationManager.GetTextTranslation("Trwa modernizacja:");
        timeLeft = timerContainer.transform.Find("Frame/Time").GetComponent<Text>();

        // The skip price cache has to be set and the PayButton attached before
        // SetSkipCrystalsButtonText(0) runs, because that method reads both through parking.
        Button skipCurrencyButton = timerContainer.transform.Find("Skip currency button").GetComponent<Button>();
        skipCurrencyButton.onClick.AddListener(() => { parking.SkipUpgradeTime(); });
        skipCrystalsButtonText = skipCurrencyButton.transform.Find("Skip").GetComponent<TextMeshProUGUI>();
        // The full crystal price is read for the next level. The button price goes down from it
        // as the upgrade progresses.
        parking.skipCrystalsMaxPrice = Singleton<UpgradeTimeAndPrice>.Instance.AmountOfCrystalsToSkipUpgradeOfParkingOrStorehouse(parking.level + 1);
        parking.payButton = skipCurrencyButton.gameObject.AddComponent<PayButton>();
        SetSkipCrystalsButtonText(0);
        StartCoroutine(parking.payButton.UpdateSetInteractable(PayButtonType.Crystals, updateFrequency));

        timerContainer.transform.Find("Reduce by 45% button").GetComponent<Button>().onClick.AddListener(() =>
        {
            Singleton<Ads>.Instance.ShowAd(() =>
            {
                parking.ReduceUpgradeTime();
                AnalyticsEvents.EventsManagerMethods.OnAdWasWatched("Budowanie/rozbudowa parkingu - skróć");
            }, true);
        });
    }

    void SetSkipCrystalsButtonText(float progress)
    {
        // The price shrinks with progress and is clamped to between 1 and the full price. For
        // example, a full price of 50 at progress 0.3 gives 35, and at 0.99 it gives 1.
        parking.payButton.price = Convert.ToUInt64(Mathf.Clamp(Mathf.CeilToInt((1 - progress) * parking.skipCrystalsMaxPrice), 1, parking.skipCrystalsMaxPrice));
        skipCrystalsButtonText.text = I2.Loc.LocalizationManager.GetTextTranslation("Pomiń") + " " + parking.payButton.price + " " + Sprites.crystalsSprite;
    }

    public void UpdateParkingIsFullLabel()
    {
        parkingIsFull.SetActive(!parking.HasFreeParkingSpots());
    }

    public void UpdateNumberOfCarsAndParkingCapacity()
    {
        // The displayed count includes cars that are moving away, while the capacity comes from
        // NumberOfParkingSpots.
        numberOfCarsAndParkingCapacity.text = parking.parkingCars.Count + "/" + parking.NumberOfParkingSpots();
    }

    /// <summary>
    /// During an upgrade the cars, the graphics and the count are hidden, and the upgrading
    /// animation is placed in upgradingContainer. A visible progress bar is hidden while a sale is
    /// running.
    /// </summary>
    public void OnStartUpgrading()
    {
        StartCoroutine(UpdateUpgradingUI());
        numberOfCarsAndParkingCapacity.gameObject.SetActive(false);
        graphicsContainer.SetActive(false);
        carsContainer.SetActive(false);
        Instantiate(Resources.Load("Animations/Upgrading parking"), upgradingContainer.transform);

        if (Singleton<CarSeller>.Instance.isCurrentlySellingCar)
        {
            parkingProgressbar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reverses OnStartUpgrading: the timer is destroyed, labels are refreshed, hidden objects are
    /// shown again, the appearance is reloaded for the new level, and the first upgrading animation
    /// child is removed.
    /// </summary>
    public void OnFinishUpgrading()
    {
        Destroy(timerContainer);
        UpdateParkingIsFullLabel();
        UpdateNumberOfCarsAndParkingCapacity();
        numberOfCarsAndParkingCapacity.gameObject.SetActive(true);
        graphicsContainer.SetActive(true);
        carsContainer.SetActive(true);
        UpdateAppearance();

        if (Singleton<CarSeller>.Instance.isCurrentlySellingCar)
        {
            parkingProgressbar.gameObject.SetActive(true);
        }

        if (upgradingContainer.transform.childCount > 0)
        {
            Destroy(upgradingContainer.transform.GetChild(0).gameObject);
        }
    }
}
