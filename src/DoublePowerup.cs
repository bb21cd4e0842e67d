/*
 * Offers to double a powerup's duration in exchange for a rewarded ad before the powerup starts.
 * ShowPanel fills a PowerupInfoPanel and wires its two buttons. Whichever way the panel closes,
 * onClosePanel calls OnPowerupClick; only the ad path sets shouldDoubleDuration first.
 */
using TMPro;
using UnityEngine.Events;

public class DoublePowerup : Singleton<DoublePowerup>
{
    [UnityEngine.HideInInspector]
    public bool shouldDoubleDuration = false;
    public const int multiplier = 2;

    public void ShowPanel(DefaultPowerup powerup)
    {
        Singleton<PanelManager>.Instance.ShowPanel(gameObject, string.Empty,
            Background.SmallToMediumRectangular, Panel.DoublePowerup, true, Direction.Bottom, (panel) => {
                var panelUI = panel.GetComponent<PowerupInfoPanel>();

                int duration = 0;

                // Only RoePowerup and KitePowerup are handled; any other powerup leaves the panel
                // unfilled and duration at 0, so both labels show 0 seconds.
                if (powerup is RoePowerup)
                {
                    panelUI.Show(powerup as RoePowerup);
                    duration = (powerup as RoePowerup).duration;
                }
                else if (powerup is KitePowerup)
                {
                    panelUI.Show(powerup as KitePowerup);
                    duration = (powerup as KitePowerup).duration;
                }

                panelUI.doubleButton.onClick.AddListener(() =>
                {
                    // The flag is set inside the ad callback and before the close, so it is
                    // already true when onClosePanel starts the powerup.
                    Singleton<Ads>.Instance.ShowAd(() =>
                    {
                        shouldDoubleDuration = true;
                        Singleton<PanelManager>.Instance.TryToClosePanel(Panel.DoublePowerup);
                    }, true);
                });

                panelUI.doubleButtonText.text = (duration * multiplier).ToString() + "s " + Sprites.advertisementSprite;

                panelUI.noDoubleButton.onClick.AddListener(() =>
                {
                    Singleton<PanelManager>.Instance.TryToClosePanel(Panel.DoublePowerup);
                });

                panelUI.noDoubleButtonText.text = duration.ToString() + "s";
            }, onClosePanel: () =>
            {
                powerup.OnPowerupClick();
            });
    }
}
