/*
 * A kite that uses the kite positions and, when clicked, passes itself with its bonus settings to
 * PowerupBonuses and plays the powerup sound.
 */
using UnityEngine;

public class KitePowerup : DefaultPowerup
{
    public static bool cheaperBuildingsUpgradePowerupIsOn = false;
    public static bool cheaperRawMaterialsPowerupIsOn;
    public static bool higherTapPowerPowerupIsOn;

    public Sprite icon;
    public int duration;
    public string bonusDescription;
    public KitePowerupType kitePowerupType;
    public float bonusFactor;

    private void Awake()
    {
        powerupName = "Kite";
        positions = PowerupsController.kitePositions;
    }

    protected override void OnActivateBonus()
    {
        Singleton<PowerupBonuses>.Instance.ActivateKiteBonus(this);
        Singleton<Sounds>.Instance.PlaySound(SoundName.PowerUp);
    }
}
