/*
 * Fills a shared info panel with a kite or roe powerup's icon and translated bonus description,
 * then makes it visible. The _isInfoboxActive flag ignores further Show calls until Close clears
 * it. Disabling the object destroys it, so PowerupBonuses asks PanelManager for a fresh panel the
 * next time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class PowerupInfoPanel : MonoBehaviour
{
    public Image currentIcon;
    public TextMeshProUGUI bonus;

    public Button doubleButton;
    public TextMeshProUGUI doubleButtonText;

    public Button noDoubleButton;
    public TextMeshProUGUI noDoubleButtonText;

    private bool _isInfoboxActive;

    public void Show(KitePowerup powerup)
    {
        if (_isInfoboxActive) {
            return;
        }

        _isInfoboxActive = true;

        currentIcon.sprite = powerup.icon;
        bonus.text = LocalizationManager.GetTextTranslation(powerup.bonusDescription);

        gameObject.SetActive(true);
    }

    public void Show(RoePowerup powerup)
    {
        if (_isInfoboxActive) {
            return;
        }

        _isInfoboxActive = true;

        currentIcon.sprite = powerup.icon;
        bonus.text = LocalizationManager.GetTextTranslation(powerup.bonusDescription);

        gameObject.SetActive(true);
    }

    public void Close()
    {
        _isInfoboxActive = false;
    }

    private void OnDisable()
    {
        Destroy(gameObject);
    }
}
