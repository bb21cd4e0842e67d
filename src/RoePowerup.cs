/*
 * Defines the roe powerup. Activating an InstantSellCars type calls CarSeller.SellCars with a
 * random value from 0.10 to 0.30 and prepares the next roe. Any other type hands itself to
 * PowerupBonuses as a timed bonus. A sound plays in both cases.
 */
using UnityEngine;

public class RoePowerup : DefaultPowerup
{
    private const float minSellCarsPercent = 0.10f;
    private const float maxSellCarsPercent = 0.30f;

    public Sprite icon;
    public int duration;
    public string bonusDescription;
    public RoePowerupType roePowerupType;
    public float bonusFactor;

    /// <summary>
    /// These static flags are set by PowerupBonuses and read by the PowerupsController factor
    /// getters.
    /// </summary>
    public static bool fasterCarsProductionPowerupIsOn = false;
    public static bool fasterCarsSellingPowerupIsOn;
    public static bool moreExpensiveCarsPowerupIsOn;

    private void Awake()
    {
        powerupName = "Roe";
        positions = PowerupsController.roePositions;
    }

    protected override void OnActivateBonus()
    {
        if (roePowerupType == RoePowerupType.InstantSellCars) {
            CarSeller.Instance.SellCars(Random.Range(minSellCarsPercent, maxSellCarsPercent));
            PrepareNext();
        } else {
            PowerupBonuses.Instance.ActivateRoeBonus(this);
        }

        Sounds.Instance.PlaySound(SoundName.PowerUp);
    }
}
