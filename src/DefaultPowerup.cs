/*
 * Runs the show, wait and hide cycle shared by the powerups placed in the scene. Prepare activates
 * the object and starts a random-delay coroutine. When the delay ends, Show loads the animation
 * prefab, places it and starts a hide timer. The timer or an accepted click leads to Hide, which
 * parks and deactivates the object, and PrepareNext then raises the "powerupHidden" event with the
 * powerup's name.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DefaultPowerup : Powerup
{
    /// <summary>
    /// True from Show until Hide; clicks are ignored while it is false.
    /// </summary>
    private bool _activeInTheWorld;
    /// <summary>
    /// Set by the first accepted click so later clicks do nothing; Hide clears it.
    /// </summary>
    private bool _activatedByPlayer;

    
    
    #region Actions

    public void OnPowerupClick()
    {

        if (_activeInTheWorld == false || _activatedByPlayer)
        {
            return;
        }
        _activatedByPlayer = true;
        // In the default flow Hide runs here, before the bonus. Subclasses that must stay visible
        // while their bonus plays override OnAboutToHide with an empty body.
        OnAboutToHide();
        OnActivateBonus();

    }
    #endregion


    public override void Prepare()
    {
        waitingToShowCoroutine = WaitToShow();
        gameObject.SetActive(true);
        StartCoroutine(waitingToShowCoroutine);
    }
    
    protected override void OnActivateBonus() {}

    protected override void SetRandomPosition()
    {
        int positionIndex = UnityEngine.Random.Range(0, positions.Count);
        Transform pickedPosition = positions[positionIndex];
        // Picking index 0 for a RoePowerup while the tutorial assistant is shown triggers a
        // recursive reroll, so that slot is skipped.
        if (Singleton<Tutorial>.Instance.assistantIsVisible && this is RoePowerup && positionIndex == 0)
        {
            SetRandomPosition();
        }
        else
        {
            transform.position = pickedPosition.position;
        }
        
    }

    protected override void OnAboutToHide() 
    { 
        Hide();
    }

    //this is called in the derived classes to be able to implement some actions after the powerup disappears
    protected override void OnHidden() {}
    

    protected override void PrepareNext()
    {
        EventManager.TriggerEvent("powerupHidden", powerupName);
    }

    protected override void Show()
    {
        LoadAnimation();
        SetRandomPosition();
        _activeInTheWorld = true;
        waitingToHideCoroutine = WaitToHide();
        StartCoroutine(waitingToHideCoroutine);
        
        if (this is PlanePowerup)
        {
            Singleton<Sounds>.Instance.PlaySound(SoundName.PlanePowerUp);
        }
        else if (this is GnomePowerup)
        {
            Singleton<Sounds>.Instance.PlaySound(SoundName.GnomePowerup);
        }
        
    }

    protected override void Hide()
    {
        _activeInTheWorld = false;
        StopCoroutine(waitingToHideCoroutine);
        UnloadAnimation();
        
        transform.position = PowerupsController.initialPosition;
        gameObject.SetActive(false);
        
        OnHidden();
        _activatedByPlayer = false;
    }


    #region Animations

    protected override void LoadAnimation()
    {
        // Unloading first keeps a single animation instance under this object even if Show runs
        // again.
        UnloadAnimation();
        powerupAnimation = Instantiate(Resources.Load("Animations/" + powerupName), transform) as GameObject;
    }
    
    protected override void UnloadAnimation()
    {
        Destroy(powerupAnimation);
    }

    #endregion

    #region Timing

    protected override float RandomizeTimeout()
    {
        // In testing mode every powerup except a plane flagged as one of many uses the testing
        // timeout. Random.Range with ints excludes the max, so 30 and 60 give whole seconds from
        // 30 to 59.
        return PowerupsController.isTestingMode &&
            (!(this is PlanePowerup) || ((this as PlanePowerup).isOneOfManyPlanes == false))
            ? PowerupsController.GetRandomTestingTimeout()
            : UnityEngine.Random.Range(frequencyMin, frequencyMax);
    }

    protected override System.Collections.IEnumerator WaitToShow()
    {
        float timeout = RandomizeTimeout();
        
        if (this is GnomePowerup)
        {
            // Gnome waits are scaled by the upgrade value, e.g. 40 s times 0.5 gives 20 s.
            timeout *= Singleton<QuickUpgrades>.Instance.GetUpgrade(QuickUpgradeType.Gnome, false, true);
        }
        
        yield return new WaitForSeconds(timeout);
        
        // A single plane can open a group instead; the controller's ShowManyPlanes then gets Show
        // as its callback.
        bool startShowManyPlanesCoroutine = (this is PlanePowerup) && (!(this as PlanePowerup).isOneOfManyPlanes) &&
                                            Singleton<PowerupsController>.Instance.CanShowManyPlanesCoroutine();
        if (startShowManyPlanesCoroutine)
        {

            StartCoroutine(Singleton<PowerupsController>.Instance.ShowManyPlanes(Show));
        }
        else
        {
            Show();
        }
        
    }

    protected override System.Collections.IEnumerator WaitToHide()
    {
        yield return new WaitForSeconds(displayDuration);
        // The hide waits frame by frame while the DoublePowerup panel is open.
        while (Singleton<PanelManager>.Instance.IsPanelVisible(Panel.DoublePowerup))
        {
            yield return null;
        }
        Hide();
        PrepareNext();
    }

    #endregion

    public bool WasActivatedByPlayer()
    {
        return _activatedByPlayer;
    }
}
