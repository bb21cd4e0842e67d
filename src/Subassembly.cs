/*
 * Moves one subassembly through a fixed list of waypoints, changing its sprite as it goes and
 * saving its SubassemblyData after each step. MoveToNextWaypoint increments targetWaypoint, saves,
 * and starts Move. On arrival, Move hands the subassembly to a stand or to quality control, passes
 * through a turn, or at the end parks it and removes itself. UpgradeCompleted runs after a stand's
 * work and decides whether to advance, skip the remaining stands, or wait. Waypoint 1 is the first
 * stand, 2 the first turn, 3–5 further stands, 6 the second turn, 7 the final stand, 8 quality
 * control and 9 the end.
 */
using Assets.Scripts.Production_line.OfflineIncome;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Subassembly : CarPartGraphics
{
    [HideInInspector]
    public SubassemblyData data = new SubassemblyData();
    public List<Transform> waypoints;
    public List<Sprite> spritesFullCarUpgrade;
    public List<bool> flipXFullCarUpgrade;
    public List<Sprite> spritesWhenStandWasSkipped;
    public float speed;
    public GameObject circleParticleSystem;
    private const float finalCarScale = 0.9f;
    private readonly Vector3 buildedCarScale = new Vector3(1.07f, 1.07f);
    private const float scaleDuration = 2f;
    private float additionalSpeedMultiplier = 1f;
    private const float additionalSpeedDuration = 5.5f;
    private const float maxAdditionalSpeedMultiplier = 2f;

    [HideInInspector]
    public SubassemblyState state
    {
        get
        {
            return data.state;
        }
    }

    [HideInInspector]
    public int upgradeLevel
    {
        get
        {
            return data.upgradeLevel;
        }
    }

    [HideInInspector]
    public CarInformation carInformation
    {
        get
        {
            return data.carInformation;
        }
    }

    public int idealPoints
    {
        get
        {
            return data.idealPoints;
        }
    }

    private int targetWaypoint
    {
        get
        {
            return data.targetWaypoint;
        }
    }

    private bool skipRestOfStands
    {
        get
        {
            return data.skipRestOfStands;
        }
    }

    private long priceOfMaterials
    {
        get
        {
            return data.priceOfMaterials;
        }
    }

    public int GetTapsNeeded()
    {
        // Example: 10 taps with an acceleration factor of 0.87 gives 8.7, which rounds to 9 taps
        // needed.
        return Convert.ToInt32(carInformation.features[CarParams.Taps] * carInformation.AccelerationOfConstructionTime());
    }

    public void UpdateAppearanceFullUpgrade()
    {
        // Waypoint n shows sprite n − 1. One step past the list end shows the finished car at
        // scale 1.07, which shrinks to 0.9 over 2 seconds divided by timeScale.
        if (targetWaypoint - 1 < spritesFullCarUpgrade.Count)
        {
            ChangeSprite(spritesFullCarUpgrade[targetWaypoint - 1]);
            spriteRenderer.flipX = flipXFullCarUpgrade[targetWaypoint - 1];
        }
        else if (targetWaypoint - 1 == spritesFullCarUpgrade.Count)
        {
            ChangeSprite(GetCarSprite());
            spriteRenderer.transform.localScale = buildedCarScale;
            spriteRenderer.transform.DOScale(finalCarScale, scaleDuration / OfflineIncomeManager.timeScale).SetEase(Ease.Linear);
            spriteRenderer.flipX = true;
        }
    }

    public void UpdateSavedAppearanceFullUpgrade()
    {
        // On restore the sprite is chosen by upgradeLevel, not by waypoint; levels 0 and 5 keep
        // the prefab's sprite.
        if (upgradeLevel == 1)
        {
            ChangeSprite(spritesFullCarUpgrade[0]);

            if (!CurrentWaypointIsFirstStand())
            {
                spriteRenderer.flipX = true;
            }

            return;
        }

        if (upgradeLevel == 2)
        {
            ChangeSprite(spritesFullCarUpgrade[2]);
            return;
        }

        if (upgradeLevel == 3)
        {
            ChangeSprite(spritesFullCarUpgrade[3]);
            return;
        }

        if (upgradeLevel == 4)
        {
            ChangeSprite(spritesFullCarUpgrade[5]);

            if (CurrentWaypointIsFourthStand())
            {
                spriteRenderer.flipX = true;
            }

            return;
        }
    }

    private void UpdateAppearanceWhenStandWasSkipped()
    {
        try
        {
            // An upgradeLevel outside the list makes the index throw; the exception is logged to
            // Crashlytics and the move continues.
            ChangeSprite(spritesWhenStandWasSkipped[upgradeLevel - 1]);
            spriteRenderer.flipX = false;
        }
        catch (Exception e)
        {
            Firebase.Crashlytics.Crashlytics.LogException(e);
        }
    }

    public Sprite GetCarSprite()
    {
        // Loads every car sprite on each call, and car ids use every second entry: id 3 maps to
        // index 6.
        Sprite[] cars = Resources.LoadAll<Sprite>("Sprites/Cars");
        int carNumber = carInformation.id * 2;
        return cars[carNumber];
    }

    public void MoveToNextWaypoint(bool immediately)
    {
        spriteRenderer.enabled = true;
        data.targetWaypoint++;

        // Speed is fixed from timeScale and the bonuses when the move starts; later changes do not
        // affect a move already in progress.
        StartCoroutine(Move(speed * OfflineIncomeManager.timeScale * QuickUpgrades.Instance.GetUpgrade(QuickUpgradeType.ProductionLine, true) * Bonuses.Instance.GetProductionLineSpeed(), immediately));

        // Saved before the move finishes, so a reload places the subassembly at its target
        // waypoint.
        Player.Instance.SaveSubassemblies(Subassemblies.Instance.data);
    }

    public bool UpgradeCompleted(bool isIdeal, long price)
    {
        // idealPoints never goes above the number of stands.
        if (isIdeal && data.idealPoints < ProductionController.Instance.numberOfStands)
        {
            data.idealPoints++;
        }

        bool machineMustBeMoved = false;

        // Adds up the material cost from each stand; GetPrice returns double this sum.
        data.priceOfMaterials += price;

        // && binds before ||, so the subassembly advances either at waypoint 7 with quality
        // control empty, or when the next stand is Ready.
        if (NextStandIsFinal() && QualityControlStand.Instance.IsEmpty() || NextStandIsReady())
        {
            if (NextStandIsFinal())
            {
                // A built car is counted when it leaves waypoint 7 for quality control.
                Achievements.Instance.AddAmountToAchievement(1, AchievementType.BuildCar);
            }

            machineMustBeMoved = true;
            MoveToNextWaypoint(false);
        }
        else if(!NextStandIsFinal())
        {
            // A next stand that is unbuilt, or has no materials while no later stand is producing,
            // makes the subassembly skip all remaining stands. Otherwise it waits in place and
            // false is returned.
            if (!NextStandWasBuilt() || (!NextStandHasMaterials() && RestOfStandsIsEmpty()))
            {
                machineMustBeMoved = true;
                data.skipRestOfStands = true;
                MoveToNextWaypoint(false);
            }
        }

        return machineMustBeMoved;

    }

    private bool NextStandHasMaterials()
    {
        // upgradeLevel indexes the next stand, the same as in NextStandWasBuilt.
        return ProductionController.Instance.stands[upgradeLevel].state != StandState.NoMaterials;
    }

    private bool RestOfStandsIsEmpty()
    {
        // Any stand from the next one onward that is in Production means the rest is not empty.
        for (int j = upgradeLevel; j < ProductionController.Instance.numberOfStands; j++)
        {
            if (ProductionController.Instance.stands[j].state == StandState.Production)
            {
                return false;
            }
        }

        return true;
    }

    private bool NextStandIsFinal()
    {
       return targetWaypoint == 7;
    }

    private bool NextStandWasBuilt()
    {
        // An index past the stand list counts as not built, so indexing stays in range.
        if (upgradeLevel >= ProductionController.Instance.stands.Count)
        {
            return false;
        }

        StandState standState = ProductionController.Instance.stands[upgradeLevel].state;
        return standState != StandState.Available && standState != StandState.Building;
    }

    private bool NextStandIsReady()
    {
        if (upgradeLevel >= ProductionController.Instance.stands.Count)
        {
            return false;
        }

        return ProductionController.Instance.stands[upgradeLevel].state == StandState.Ready;
    }

    private void AdditionalSpeed()
    {
        additionalSpeedMultiplier = maxAdditionalSpeedMultiplier;
        // Tweens the multiplier from 2 back to 1 over 5.5 seconds, so the run to quality control
        // starts at double speed and slows down.
        DOTween.To(() => additionalSpeedMultiplier, multiplier => additionalSpeedMultiplier = multiplier, 1f, additionalSpeedDuration);
    }

    private IEnumerator Move(float speed, bool immediately)
    {
        if (CurrentWaypointIsQualityControl())
        {
            int speedOrderInLayer = 103;
            // From quality control onward the car is drawn with sorting order 103, above sprites
            // with lower orders.
            spriteRenderer.sortingOrder = speedOrderInLayer;
            AdditionalSpeed();
        }

        Vector3 endPostion = waypoints[targetWaypoint].position;

        if (!immediately)
        {
            data.state = SubassemblyState.Moving;

            // MoveTowards lands exactly on the target, so the exact equality check ends the loop.
            while (transform.position != endPostion)
            {
                transform.position = Vector3.MoveTowards(transform.position, endPostion, speed * additionalSpeedMultiplier * Time.deltaTime);
                yield return null;
            }
        }
        else
        {
            transform.position = endPostion;
        }

        // At waypoint 9 the car is parked unless it skipped stands, removed from saved data and
        // destroyed, and Bankruptcy re-checks the money balance.
        if (NoMoreWaypoints())
        {
            if (!skipRestOfStands)
            {
                Parking.Instance.CreateParkingCar(this);
            }

            Subassemblies.Instance.data.subassemblies.Remove(data);
            Player.Instance.SaveSubassemblies(Subassemblies.Instance.data);

            Destroy(gameObject);
            Bankruptcy.Instance.OnMoneyAmountChanged();
        }
        else if (WaypointIsNotStand() || skipRestOfStands)
        {
            // On turns, the full-upgrade sprite is shown. A skipped subassembly shows it at the
            // first turn and the skipped-stand sprite at the second.
            if (!skipRestOfStands || CurrentWaypointIsFirstTurn())
            {
                UpdateAppearanceFullUpgrade();
            }
            else if (CurrentWaypointIsSecondTurn())
            {
                UpdateAppearanceWhenStandWasSkipped();
            }

            if (CurrentWaypointIsFinalStand() && skipRestOfStands)
            {
                // A skipped subassembly is paid at waypoint 7 rather than parked: 2 × material
                // cost × 10, adjusted by CarSeller. wasPaid stops Start from refunding it after a
                // reload.
                long price = data.GetPrice() * 10;
                PaymentAnimation.Instance.DoNotShowNextAnimation();
                price = CarSeller.Instance.GetCarOrSubassemblyPrice(price);
                Player.AddMoney(price);
                data.wasPaid = true;
                ShowPrice(price);
                EarningsAnimatorManager.Instance.PlayCurrencyEarnAnimation(price, PositionsConverter.ConvertCurrentWorldPositionToScreenPosition(transform.position), CurrencyAnimType.Money,CanvasType.BelowUI);
            }

            // Turns and skipped stands are not stops, so movement continues straight away.
            MoveToNextWaypoint(false);
        }
        else if (CurrentWaypointIsQualityControl())
        {
            QualityControlStand.Instance.StartWork(this);
        }
        else
        {
            Stand stand = GetStand();

            if (stand.subassembly == null)
            {
                // Waits frame by frame while the stand is upgrading before handing the subassembly
                // over.
                while (stand.upgradingInProgress)
                {
                    yield return null;
                }

                GetStand().SubassemblyArrived(this, immediately);
                data.state = SubassemblyState.Upgrading;
                Player.Instance.SaveSubassemblies(Subassemblies.Instance.data);
            }
            else
            {
                // If the stand already holds a subassembly, this one is refunded at GetPrice and
                // removed instead of waiting.
                PaymentAnimation.Instance.DoNotShowNextAnimation();
                Player.AddMoney(data.GetPrice());
                Subassemblies.Instance.data.subassemblies.Remove(data);
                Player.Instance.SaveSubassemblies(Subassemblies.Instance.data);
                Destroy(gameObject);
            }
        }
    }

    private void ShowPrice(long price)
    {
        // Requires a child at Canvas/Text with a TextMeshProUGUI component; otherwise Find returns
        // null and this line throws.
        TextMeshProUGUI text = transform.Find("Canvas/Text").GetComponent<TextMeshProUGUI>();
        text.text = DisplayedAmount.GetDisplayedAmount(price);
    }

    private bool CurrentWaypointIsFirstStand()
    {
        return targetWaypoint == 1;
    }
    private bool CurrentWaypointIsFirstTurn()
    {
        return targetWaypoint == 2;
    }
    private bool CurrentWaypointIsFourthStand()
    {
        return targetWaypoint == 5;
    }
    private bool CurrentWaypointIsSecondTurn()
    {
        return targetWaypoint == 6;
    }
    private bool CurrentWaypointIsFinalStand()
    {
        return targetWaypoint == 7;
    }
    private bool CurrentWaypointIsQualityControl()
    {
        return targetWaypoint == 8;
    }
    private bool NoMoreWaypoints()
    {
        return targetWaypoint == 9;
    }

    public Stand GetStand()
    {
        if (targetWaypoint == 1)
        {
            return ProductionController.Instance.stands[0];
        }

        // Waypoints 3–5 map to stands 1–3; every other waypoint except 1 maps to stands[4], the
        // stand at waypoint 7.
        if (targetWaypoint >= 3 && targetWaypoint <= 5)
        {
            return ProductionController.Instance.stands[targetWaypoint - 2];
        }
        else
        {
            return ProductionController.Instance.stands[4];
        }
    }

    private bool WaypointIsNotStand()
    {
        return CurrentWaypointIsFirstTurn() || CurrentWaypointIsSecondTurn();
    }
}
