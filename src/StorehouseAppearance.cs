/*
 * Drives the storehouse's on-screen state during an upgrade. OnStartUpgrading hides the building
 * sprite, spawns an upgrade animation and starts a coroutine that creates a countdown timer, then
 * refreshes the time left and the skip price every updateFrequency seconds while Storehouse's
 * passed time is below its total. OnFinishUpgrading removes the timer and animation, shows the
 * sprite for the new level and moves it to its slot. The timer's buttons call back into
 * Storehouse, which in turn calls UpdateUpgradingTimeLeft, so both classes share the upgrade time
 * fields held in Storehouse.data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;


public class StorehouseAppearance: MonoBehaviour
{
    [HideInInspector] public GameObject timerContainer;
    public Storehouse storehouse;
    public GameObject upgradeButton;
    public SpriteRenderer graphicsContainer;
    public GameObject upgradingContainer; // pojawia się animacja ulepszania
    public GameObject timer;
    public StandAndStorehouseProgressbar storehouseProgressbar; 
    public List<GameObject> positions;
    private Text timeLeft;
    private float updateFrequency = 1; // jeśli updatuje się za dużo razy na minute wymaga update (wtedy muszę też uwzględnić to w FindAllTimeBasedResource w Storehouse controller)
    private TextMeshProUGUI skipCrystalsButtonText;

    public void OnStartUpgrading() // wywołanie ulepszenia
    {
        // The coroutine runs before the animation is spawned, but its first wait comes after
        // InstantiateTimer, so the timer exists within this same call.
        StartCoroutine(UpdateUpgradingUI());
        graphicsContainer.gameObject.SetActive(false);
        Instantiate(Resources.Load("Animations/Upgrading storehouse"), upgradingContainer.transform); // animacja ulepszania
    }

    private IEnumerator UpdateUpgradingUI() // do update budynku - ulepszamy - update ckażdą sekundę
    {
        upgradeButton.SetActive(false); // zdejmujemy upgrade button

        InstantiateTimer(); 

        UpdateUpgradingTimeLeft();
        // Half an interval of delay offsets the UI refresh from the one-second ticks of the
        // upgrade progress in Storehouse.
        yield return new WaitForSeconds(updateFrequency/2.0f); 

        // The loop ends once the passed time reaches the total. A skip or reduce that reaches the
        // total stops it on the next pass, and Storehouse then calls OnFinishUpgrading.
        while(storehouse.upgradingTimePassed < storehouse.upgradingTimeInSeconds)
        {
            UpdateUpgradingTimeLeft(); 
            SetSkipCrystalsButtonText(storehouse.upgradingTimePassed / storehouse.upgradingTimeInSeconds);
            yield return new WaitForSeconds(updateFrequency);
        }
        
    }

    public void OnFinishUpgrading() // zakonczyliśmy upgrade
    {
        Destroy(timerContainer); // usuń timer

        graphicsContainer.gameObject.SetActive(true);
        UpdateAppearance();

        upgradeButton.SetActive(true);

        // Removes only the first child, the single animation instance OnStartUpgrading spawns per
        // upgrade.
        if(upgradingContainer.transform.childCount > 0) // usunięcie animacji ulepszania
        {
            Destroy(upgradingContainer.transform.GetChild(0).gameObject);
        }
    }

    public void UpdateAppearance() // update wyglądu magazynu po ulepszaniu
    {
        graphicsContainer.sprite = GetStorehouseSprite(storehouse.level); // załadujemy sprite dla magazynu

        SetPosition();
    }

    public void UpdateUpgradingTimeLeft() // update
    {
        float UpgradingTimeLeft = storehouse.upgradingTimeInSeconds - storehouse.upgradingTimePassed;
        if(timeLeft != null)
        {
            timeLeft.text = DisplayedLeftTime.WithoutSquareBrackets(UpgradingTimeLeft);
        }
    }

    private void InstantiateTimer() // szybkie skakanie po pozostałym czasie - buy currency
    {
        timerContainer = (GameObject)Instantiate(Resources.Load("Build or upgrade timer"), timer.transform);

        var inProgress = timerContainer.transform.Find("Frame/In progress");
        // The label always reads as an upgrade, since the storehouse has no separate building
        // phase.
        inProgress.GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation("Trwa modernizacja:");

        timeLeft = timerContainer.transform.Find("Frame/Time").GetComponent<Text>(); // znajdź napis z pozostałym czasem   
        
        // PRZYCISKI

        // Skip currency button
        var skipCurrencyButton = timerContainer.transform.Find("Skip currency button").GetComponent<Button>();

        skipCurrencyButton.onClick.AddListener(() =>
        {
	        storehouse.SkipUpgradeTime();
	    });

        skipCrystalsButtonText = skipCurrencyButton.transform.Find("Skip").GetComponent<TextMeshProUGUI>();
        // Skip price for the level being built (level + 1), as for stands.
        storehouse.skipCrystalsMaxPrice = UpgradeTimeAndPrice.Instance.AmountOfCrystalsToSkipUpgradeOfParkingOrStorehouse(storehouse.level + 1);

        // A new PayButton is added to each newly created timer, so it is destroyed along with that
        // timer's container.
        storehouse.payButton = skipCurrencyButton.gameObject.AddComponent<PayButton>();
        
        // Starts at full price (progress 0) before the first loop refresh.
        SetSkipCrystalsButtonText(0);
        StartCoroutine(storehouse.payButton.UpdateSetInteractable(PayButtonType.Crystals, updateFrequency));
        
        // Reduce by 45% button - (subtract by a certain percentage) odejmij o pewien procent
        var reduceByPercentageButton = timerContainer.transform.Find("Reduce by 45% button").GetComponent<Button>(); 
        reduceByPercentageButton.onClick.AddListener(() =>
        {
            Ads.Instance.ShowAd(() =>
            {
                storehouse.ReduceUpgradeTime();

                AnalyticsEvents.EventsManagerMethods.OnAdWasWatched("Budowanie/rozbudowa magazynu - skróć");
            });
	    });
    }

    private void SetSkipCrystalsButtonText(float progress) 
    {
        // The price shrinks with progress and is rounded up, with a floor of 1. For example, a max
        // of 100 at progress 0.37 gives ceil(63) = 63, and at progress 0.999 gives 1 rather than
        // 0.
        storehouse.payButton.price = Convert.ToUInt64(Mathf.Clamp(Mathf.CeilToInt((1.0f - progress) * storehouse.skipCrystalsMaxPrice), 1, storehouse.skipCrystalsMaxPrice));

        skipCrystalsButtonText.text = LocalizationManager.GetTextTranslation("Pomiń") + " " + storehouse.payButton.price.ToString() + " " + Sprites.crystalsSprite; 
    }
    
    public Sprite GetStorehouseSprite(int level) // zwraca sprite magazynu na danym levelu
    {
        // dla poziomów 1-22 to Storehouse 1, 23-37 Storehouse 2, poziomy 38-49 Storehouse 3
        const int amountOfSpritesInFirst = 21; // zakładając że indeksowanie było by od 0 to do pierwszej ogólnej "1" (bez dodatkowych 1 z powodu jak jest zapisany level)
        const int amountOfSpritesInSecond = 15;
        const int amountOfSpritesInThird = 12;

        int spriteIndex;
        int sheet;

        // Levels map to sheets by running totals of 21, 36 and 48. For example, level 20 gives
        // sheet 1 index 20, level 21 gives sheet 2 index 0, level 36 gives sheet 3 index 0, and
        // level 48 gives sheet 4 index 0.
        if(level < amountOfSpritesInFirst)
        {
            spriteIndex = level;
            sheet = 1;
        }
        else if(level < amountOfSpritesInFirst + amountOfSpritesInSecond)
        {
            spriteIndex = level - amountOfSpritesInFirst;
            sheet = 2;
        }
        else if(level < amountOfSpritesInFirst + amountOfSpritesInSecond + amountOfSpritesInThird)
        {
            spriteIndex = level - amountOfSpritesInFirst - amountOfSpritesInSecond;
            sheet = 3;
        }
        else
        {
            spriteIndex = level - amountOfSpritesInFirst - amountOfSpritesInSecond - amountOfSpritesInThird;
            sheet = 4;
        }

        // The sheet is reloaded through Resources on every call, and spriteIndex must be within
        // that sheet's sprite count.
        Sprite[] allSprites = Resources.LoadAll<Sprite>("Sprites/Storehouse/Storehouse " + sheet); 
        return allSprites[spriteIndex];
    }

    public void CreateNewSubassemblyStarted()
    {
        // Hides upgrading while the subassembly progressbar is visible.
        // CreateNewSubassemblyFinished restores it.
        upgradeButton.SetActive(false);
        storehouseProgressbar.gameObject.SetActive(true);
    }

    public void CreateNewSubassemblyFinished()
    {
        storehouseProgressbar.SetValue(0);
        storehouseProgressbar.gameObject.SetActive(false);
        upgradeButton.SetActive(true);
    }

    private void SetPosition()
    {
        // Positions must be listed in ascending order of their numeric names. The first slot whose
        // name is at least the level wins, and if none matches, the sprite stays where it was.
        foreach(GameObject position in positions)
        {
            // Each position's name must parse as an integer, or Convert throws.
            if(storehouse.level <= Convert.ToInt32(position.name))
            {
                graphicsContainer.gameObject.transform.position = position.transform.position;
                break;
            }
        }
    }
    

}
