/*
 * Shows a panel where the player types a code and grants a one-time crystal reward when it
 * matches. The controls are found by child name each time the panel opens, and their listeners are
 * wired then. On a match, crystals are added, the input is hidden, the collected flag is saved to
 * the player's data and the crystal shop is notified. CanRewardBeCollected combines that flag with
 * the enable switch.
 */
using DG.Tweening;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RedeemCodeData
{
    public bool rewardWasCollected;
}

public class RedeemCode : Singleton<RedeemCode>
{
    private TextMeshProUGUI informationText;

    private InputField codeInputField;
    private Button confirmButton;

    private TextMeshProUGUI rewardInformation;

    /// <summary>
    /// Set after a wrong entry, so that the next end of editing clears the red error message.
    /// </summary>
    private bool errorIsActive;

    private const int rewardInCrystals = 1000;

    private const string code = "PGA2018";

    private RedeemCodeData data;

    private bool enableRedeemCode = true;

    #region Unity Methods
    private void Start()
    {
        data = Player.Instance.redeemCodeData;
    }
    #endregion

    public void ShowPanel()
    {
        PanelManager.Instance.ShowPanel(gameObject, string.Empty, Background.SmallRectangular, Panel.RedeemCode, false, Direction.Unspecified,
            delegate (GameObject panel)
            {
                informationText = panel.transform.Find("Enter code").GetComponent<TextMeshProUGUI>();

                codeInputField = panel.transform.Find("InputField").GetComponent<InputField>();
                // The code parameter here belongs only to this lambda; it does not affect the
                // comparison below.
                codeInputField.onEndEdit.AddListener((string code) => { if (errorIsActive) { informationText.text = string.Empty; } });

                confirmButton = panel.transform.Find("Confirm").GetComponent<Button>();
                confirmButton.onClick.AddListener(() =>
                {
                    // code here is the class constant. The comparison is exact and case-sensitive.
                    if (codeInputField.text.Equals(code))
                    {
                        OnCodeIsCorrect();
                    }
                    else
                    {
                        errorIsActive = true;
                        informationText.text = I2.Loc.LocalizationManager.GetTextTranslation("Kod jest nieprawidłowy") + ".";
                        informationText.color = Color.red;
                    }
                });

                rewardInformation = panel.transform.Find("You have received crystals").GetComponent<TextMeshProUGUI>();
            },
            null, null, null, null, false, false, false, true);
    }

    public bool CanRewardBeCollected()
    {
        return enableRedeemCode && !data.rewardWasCollected;
    }

    private void OnCodeIsCorrect()
    {
        Player.AddCrystals(rewardInCrystals, AnalyticsEvents.SourceOfCrystalEarnings.RedeemCode);

        informationText.gameObject.SetActive(false);
        rewardInformation.gameObject.SetActive(true);
        // The localized template's /1/ placeholder is replaced by a line break and the amount with
        // digit spacing.
        rewardInformation.text = I2.Loc.LocalizationManager.GetTextTranslation("Otrzymałeś /1/ kryształów").Replace("/1/", "\n" + DisplayedAmount.GetDisplayedAmountWithSpaces(rewardInCrystals));

        codeInputField.gameObject.SetActive(false);
        confirmButton.gameObject.SetActive(false);

        Sounds.Instance.PlaySound(SoundName.CongratulationsAndAchievement);

        // The flag is set and saved only after the crystals are granted and the UI is switched.
        data.rewardWasCollected = true;
        Player.Instance.SaveRedeemCode(data);

        BuyingCrystalsPanel.Instance.OnCodeRewardCannotBeCollected();
    }
}
