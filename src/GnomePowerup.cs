/*
 * Pays crystals when the gnome powerup is clicked. The gnome's animation stays on screen while
 * flying crystal copies spawn, the crystals are granted, and then it hides and raises the
 * next-powerup event.
 */
using System.Collections;
using UnityEngine;

public class GnomePowerup : DefaultPowerup
{
    [SerializeField] private int _bonusCrystals;

    private GameObject _currencyLazy;
    private GameObject _currency
    {
        get
        {
            // Caches the first child of the current animation instance. After Hide destroys that
            // instance, the cached child compares equal to null and is read again from the next
            // instance.
            if (_currencyLazy == null && powerupAnimation != null)
            {
                _currencyLazy = powerupAnimation.transform.GetChild(0).gameObject;
            }
            return _currencyLazy;
        }
    }

    private void Awake()
    {
        powerupName = "Gnome";
        positions = PowerupsController.gnomePositions;
    }

    protected override void OnActivateBonus()
    {
        StopCoroutine(waitingToHideCoroutine);
        StartCoroutine(ActivateBonus());
    }

    private IEnumerator ActivateBonus()
    {
        Singleton<EarningsAnimatorManager>.Instance.PlayCurrencyEarnAnimation(_bonusCrystals, PositionsConverter.GetMousePosition(), CurrencyAnimType.Crystals, CanvasType.BelowUI);
        
        powerupAnimation.GetComponent<Animator>().SetBool("showCrystal", true);
        // Spawns _bonusCrystals - 1 copies 0.025 s apart. With 10 crystals that is 9 copies over
        // 0.225 s, and the crystals are added about 1.1 s later.
        for (int i = 0; i < _bonusCrystals - 1; i++)
        {
            yield return new WaitForSeconds(0.025f * Mathf.Min(1, _bonusCrystals));
            CurrencyAnimation();
        }
        yield return new WaitForSeconds(1.1f);
        Player.AddCrystals(_bonusCrystals, AnalyticsEvents.SourceOfCrystalEarnings.PowerUp);
        
        yield return new WaitForSeconds(0.3f);
        Hide();
        PrepareNext();
        Singleton<Sounds>.Instance.PlaySound(SoundName.PowerUp);
    }

    private void CurrencyAnimation()
    {
        GameObject currencyObject = Instantiate(_currency);
        Transform currencyTransform = _currency.transform;
        
        currencyObject.transform.SetParent(currencyTransform.parent);
        currencyObject.transform.position = currencyTransform.position;
        currencyObject.SetActive(true);
    }


    /// <summary>
    /// Left empty so a click does not hide the gnome while ActivateBonus is still running.
    /// </summary>
    protected override void OnAboutToHide()
    {
    }
}
