/*
 * Shows a congratulations panel whose message depends on the given type, optionally granting a
 * reward first, and plays a sound. The content callback picks the message and wires the OK button
 * to close the panel. The close callback forwards to onClosePanel when one is given.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Congratulations : Singleton<Congratulations>
{
    /// <summary>
    /// addReward is invoked without a null check in the two reward cases, so callers must supply it
    /// for ReceivedMoneyAndCrystals and ReceivedCrystals. A type the switch doesn't handle leaves
    /// the message empty.
    /// </summary>
    public void ShowPanel(CongratulationsType congratulationsType, UnityAction onClosePanel = null, UnityAction addReward = null, bool onlyOnePanelCanBeVisibleAtATime = false)
    {
        PanelManager.Instance.ShowPanel(gameObject, "Gratulacje!", Background.MediumOrange, Panel.Congratulations, true, Direction.Left, panel =>
        {
            var information = string.Empty;
            
            switch (congratulationsType)
            {
                case CongratulationsType.WholeProductionLine:
                {
                    information = LocalizationManager.GetTextTranslation("Wybudowałeś całą linię produkcyjną!");
                    break;
                }
                case CongratulationsType.CompanyWasEstablished:
                {
                    information = LocalizationManager.GetTextTranslation("Gratuluje, właśnie założyłeś spółkę!");
                    break;
                }
                case CongratulationsType.ReceivedMoneyAndCrystals:
                {
                    // The reward is applied inside the content callback, before the message text
                    // is built.
                    addReward();
                    
                    // Amounts shown are the notification rewards, not read from what addReward grants.
                    information = LocalizationManager.GetTextTranslation("Otrzymałeś /1/ oraz /2/").Replace("/1/", DisplayedAmount.GetDisplayedAmount(Notifications.moneyReward) 
                                                                                      + " " + Sprites.moneySprite).Replace("/2/", DisplayedAmount.GetDisplayedAmount(Notifications.crystalsReward) 
                                                                                                                                  + " " + Sprites.crystalsSprite);
                    break;
                }
                case CongratulationsType.ReceivedCrystals:
                {
                    addReward();
                    
                    // The crystal amount is read from the Notifications instance, unlike the case
                    // above, which reads static fields.
                    information = LocalizationManager.GetTextTranslation("Otrzymałeś /1/ kryształów").Replace("/1/", DisplayedAmount.GetDisplayedAmount(Notifications.Instance.freeCrystalsReward));
                    break;
                }
            }
            
            panel.transform.Find("Information").GetComponent<TextMeshProUGUI>().text = information;

            panel.transform.Find("OK button").GetComponent<Button>().onClick.AddListener(() =>
            {
                PanelManager.Instance.TryToClosePanel(Panel.Congratulations);
            });
            
        }, null, null, null, () => onClosePanel?.Invoke(), false, false, onlyOnePanelCanBeVisibleAtATime);
        
        // The sound is requested right after ShowPanel is called, not from the OK handler.
        Sounds.Instance.PlaySound(SoundName.CongratulationsAndAchievement);

    }
}
