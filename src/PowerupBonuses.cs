/*
 * Runs the timed kite and roe bonuses. Activation sets one static effect flag and a duration, and
 * a coroutine then counts the time down, updates the on-screen timer and saves progress now and
 * then. On expiry the coroutine clears the effect flags, hides the panel and raises a
 * "powerupHidden" event. Time left and the last powerup ids are kept in SaveGame, so Prepare can
 * restore a running bonus after a reload and resume its countdown. The static active flags are
 * shared with PowerupsController, which does not spawn a new kite or roe powerup while the
 * matching bonus runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PowerupBonuses : Singleton<PowerupBonuses>
{
    /// <summary>
    /// Minimum gap between periodic saves. The countdown loop ticks every 0.2 s, so a save happens
    /// about every sixth tick.
    /// </summary>
    private const int _SAVE_STATE_INTERVAL_SEC = 1;

    public Transform panelsContainer;

    public GameObject kitePanel;
    public GameObject roePanel;
    public Text kitePanelTimeLeft;
    public Text roePanelTimeLeft;

    /// <summary>
    /// These are static so PowerupsController can read them without an instance. They are set by
    /// loading and by the coroutines, and cleared on expiry.
    /// </summary>
    public static bool kiteBonusIsActive;
    public static bool roeBonusIsActive;

    private PowerupInfoPanel _infoPanel;

    /// <summary>
    /// The saved state is read once per scene load, so a reloaded scene resumes a running bonus.
    /// </summary>
    private bool _powerupsStateLoaded;
    
    // seconds

    private float _kiteBonusTimeLeft;
    private float _roeBonusTimeLeft;

    /// <summary>
    /// These are not read or written anywhere in this class.
    /// </summary>
    private DateTime _kiteActivateDateTime;
    private DateTime _roeActivateDateTime;

    private DateTime _lastPowerupStateSaveDateTime;

    private string _lastKitePowerupId;
    private string _lastRoePowerupId;
    /// <summary>
    /// Set by AddOfflineTime and added into each coroutine's deadline when the countdown starts.
    /// </summary>
    private float secondsOffline;

    protected PowerupBonuses()
    {
    }

    public static void Prepare() {
        Instance._Prepare();
    }

    private void _Prepare()
    {
        // Starting the save clock now means the first periodic save waits a full interval.
        _lastPowerupStateSaveDateTime = DateTime.UtcNow;

        _LoadPowerupsState();

        // Loading has already set the active flags from the saved time left, so only a bonus that
        // still had time resumes here.
        if (kiteBonusIsActive) StartCoroutine(KiteBonusCoroutine());
        if (roeBonusIsActive) StartCoroutine(RoeBonusCoroutine());
    }

    private void _LoadPowerupsState()
    {
        // if _powerupsStateLoaded, then we do not need to load something
        if (_powerupsStateLoaded) {
            return;
        }

        _kiteBonusTimeLeft = SaveGame.GetFloat("kiteBonusTimeLeft",0f);
        _roeBonusTimeLeft  = SaveGame.GetFloat("roeBonusTimeLeft",0f);

        // Any positive saved time counts as a running bonus. The saved id then tells which effect
        // flag to turn back on.
        kiteBonusIsActive = _kiteBonusTimeLeft > 0;
        roeBonusIsActive  = _roeBonusTimeLeft  > 0;

        if (kiteBonusIsActive) {
            _lastKitePowerupId = SaveGame.GetString("lastKitePowerupId");

            KitePowerup powerup = PowerupsController.GetKitePowerupById(_lastKitePowerupId);

            // If the saved id matches no kite powerup, the bonus still counts down but no effect
            // flag is set.
            if (powerup != null) {
                if (powerup.kitePowerupType == KitePowerupType.CheaperBuildingsUpgrade) {
                    KitePowerup.cheaperBuildingsUpgradePowerupIsOn = true;
                } else if (powerup.kitePowerupType == KitePowerupType.CheaperRawMaterials) {
                    KitePowerup.cheaperRawMaterialsPowerupIsOn = true;
                } else if (powerup.kitePowerupType == KitePowerupType.HigherTapPower) {
                    KitePowerup.higherTapPowerPowerupIsOn = true;
                }
            }
        }

        if (roeBonusIsActive) {
            _lastRoePowerupId = SaveGame.GetString("lastRoePowerupId");

            RoePowerup powerup = PowerupsController.GetRoePowerupById(_lastRoePowerupId);

            if (powerup != null) {
                if (powerup.roePowerupType == RoePowerupType.FasterCarsProduction) {
                    RoePowerup.fasterCarsProductionPowerupIsOn = true;
                } else if (powerup.roePowerupType == RoePowerupType.FasterCarsSelling) {
                    RoePowerup.fasterCarsSellingPowerupIsOn = true;
                } else if (powerup.roePowerupType == RoePowerupType.MoreExpensiveCars) {
                    RoePowerup.moreExpensiveCarsPowerupIsOn = true;
                }
            }
        }

        _powerupsStateLoaded = true;
    }

    private void AttemptToSavePowerupsState()
    {
        DateTime now = DateTime.UtcNow;

        // The check is strictly greater, so exactly one second since the last save is not enough.
        if (now - _lastPowerupStateSaveDateTime > TimeSpan.FromSeconds(_SAVE_STATE_INTERVAL_SEC)) {
            SavePowerupsState();
        }
    }

    private void SavePowerupsState()
    {
        SaveGame.SaveFloat("kiteBonusTimeLeft", _kiteBonusTimeLeft,false);
        SaveGame.SaveFloat("roeBonusTimeLeft", _roeBonusTimeLeft,false);

        // Ids are written only while a bonus runs. Loading reads an id only when the saved time
        // left is positive.
        if (kiteBonusIsActive) {
            SaveGame.SaveString("lastKitePowerupId",_lastKitePowerupId, false);
        }
        if (roeBonusIsActive) {
            SaveGame.SaveString("lastRoePowerupId", _lastRoePowerupId, false);
        }

        _lastPowerupStateSaveDateTime = DateTime.UtcNow;
    }

    public void ActivateKiteBonus(KitePowerup powerup)
    {
        _lastKitePowerupId = powerup.powerupId;

        KitePowerupType powerupType = powerup.kitePowerupType;

        // When the DoublePowerup flag is set, the duration is multiplied by
        // DoublePowerup.multiplier; otherwise it is multiplied by 1. Clearing the flag right after
        // makes the doubling apply to this one activation only.
        _kiteBonusTimeLeft = powerup.duration * (DoublePowerup.Instance.shouldDoubleDuration ? DoublePowerup.multiplier : 1);
        DoublePowerup.Instance.shouldDoubleDuration = false;

        if (powerupType == KitePowerupType.CheaperBuildingsUpgrade) {
            KitePowerup.cheaperBuildingsUpgradePowerupIsOn = true;
        } else if (powerupType == KitePowerupType.CheaperRawMaterials) {
            KitePowerup.cheaperRawMaterialsPowerupIsOn = true;
        } else if (powerupType == KitePowerupType.HigherTapPower) {
            KitePowerup.higherTapPowerPowerupIsOn = true;
        }

        // A second activation while a countdown runs starts another coroutine over the same shared
        // time-left field.
        StartCoroutine(KiteBonusCoroutine());
    }

    public void ActivateRoeBonus(RoePowerup powerup)
    {
        _lastRoePowerupId = powerup.powerupId;

        RoePowerupType powerupType = powerup.roePowerupType;

        _roeBonusTimeLeft = powerup.duration * (DoublePowerup.Instance.shouldDoubleDuration ? DoublePowerup.multiplier : 1);
        DoublePowerup.Instance.shouldDoubleDuration = false;

        if (powerupType == RoePowerupType.FasterCarsProduction) {
            RoePowerup.fasterCarsProductionPowerupIsOn = true;
        } else if (powerupType == RoePowerupType.FasterCarsSelling) {
            RoePowerup.fasterCarsSellingPowerupIsOn = true;
        } else if (powerupType == RoePowerupType.MoreExpensiveCars) {
            RoePowerup.moreExpensiveCarsPowerupIsOn = true;
        }

        StartCoroutine(RoeBonusCoroutine());
    }

    private IEnumerator KiteBonusCoroutine()
    {
        kiteBonusIsActive = true;
        kitePanel.SetActive(true);

        // Trace with 60 s left at Time.time 100: the deadline is 160 + secondsOffline. Ten seconds
        // later the loop computes 160 + secondsOffline − 110 − secondsOffline = 50.
        float deactivateTime = Time.time + _kiteBonusTimeLeft + secondsOffline;

        while (_kiteBonusTimeLeft > 0) {
            _kiteBonusTimeLeft = deactivateTime - Time.time - secondsOffline;
            UpdateBonusesPanelKite();

            // Runs every tick but writes only once the save interval has passed.
            AttemptToSavePowerupsState();

            yield return new WaitForSeconds(0.2f);
        }

        // Saving after expiry writes a time left of zero or below, so the next load treats the
        // bonus as over.
        DeactivateKiteBonus();
        kiteBonusIsActive = false;
        SavePowerupsState();
    }

    private IEnumerator RoeBonusCoroutine()
    {
        roeBonusIsActive = true;
        roePanel.SetActive(true);

        float deactivateTime = Time.time + _roeBonusTimeLeft + secondsOffline;

        while (_roeBonusTimeLeft > 0) {
            _roeBonusTimeLeft = deactivateTime - Time.time - secondsOffline;
            UpdateBonusesPanelRoe();

            AttemptToSavePowerupsState();

            yield return new WaitForSeconds(0.2f);
        }

        DeactivateRoeBonus();
        roeBonusIsActive = false;
        SavePowerupsState();
    }

    private void UpdateBonusesPanelKite()
    {
        // Only the minutes and seconds parts are shown. For example, 125.4 s gives "2:05".
        TimeSpan t = TimeSpan.FromSeconds(_kiteBonusTimeLeft);
        kitePanelTimeLeft.text = t.Minutes + ":" + t.Seconds.ToString("00");
    }

    private void UpdateBonusesPanelRoe()
    {
        TimeSpan t = TimeSpan.FromSeconds(_roeBonusTimeLeft);
        roePanelTimeLeft.text = t.Minutes + ":" + t.Seconds.ToString("00");
    }

    private void DeactivateKiteBonus()
    {
        kiteBonusIsActive = false;

        KitePowerup.cheaperBuildingsUpgradePowerupIsOn = false;
        KitePowerup.cheaperRawMaterialsPowerupIsOn = false;
        KitePowerup.higherTapPowerPowerupIsOn = false;
        kitePanel.SetActive(false);

        // PowerupsController handles this event by preparing the next kite powerup.
        EventManager.TriggerEvent("powerupHidden", "Kite");
    }

    private void DeactivateRoeBonus()
    {
        roeBonusIsActive = false;
        
        RoePowerup.fasterCarsProductionPowerupIsOn = false;
        RoePowerup.fasterCarsSellingPowerupIsOn = false;
        RoePowerup.moreExpensiveCarsPowerupIsOn = false;
        roePanel.SetActive(false);

        EventManager.TriggerEvent("powerupHidden", "Roe");
    }

    public void ShowKiteInformationPanel()
    {
        // if no kite icon selected in the current session - do nothing
        if (string.IsNullOrEmpty(_lastKitePowerupId)) {
            return;
        }

        KitePowerup kitePowerup = PowerupsController.GetKitePowerupById(_lastKitePowerupId);
        GetPowerupInfoPanel().Show(kitePowerup);
    }

    public void ShowRoeInformationPanel()
    {
        // if no roe icon selected in the current session - do nothing
        if (string.IsNullOrEmpty(_lastRoePowerupId)) {
            return;
        }

        RoePowerup roePowerup = PowerupsController.GetRoePowerupById(_lastRoePowerupId);
        GetPowerupInfoPanel().Show(roePowerup);
    }

    private PowerupInfoPanel GetPowerupInfoPanel()
    {
        // When the panel is already visible, the cached _infoPanel from an earlier ShowPanel
        // callback is returned.
        if (!PanelManager.Instance.IsPanelVisible(Panel.PowerupInfo)) {
            PanelManager.Instance.ShowPanel(panelsContainer.gameObject, string.Empty, Background.SmallToMedium, Panel.PowerupInfo, true, Direction.Bottom, delegate(GameObject panel) {
                _infoPanel = panel.GetComponent<PowerupInfoPanel>();
            });
        }

        return _infoPanel;
    }

    public void AddOfflineTime(int secondsOffline)
    {
        // Each call replaces the stored value; values are not added together.
        this.secondsOffline = secondsOffline;
    }
}
