/*
 * Fills one shared panel to either build a stand or upgrade it, depending on which entry method
 * ran last. Both entry methods store the stand and the mode in fields and then call ShowPanel.
 * ShowPanel hands PanelManager a callback that sets the build time, fills the panel through
 * InformationInPanel and drives the tutorial for the first stand. InformationInPanel writes the
 * sprite and description, then either the price and time or the accuracy and durability figures.
 * It also wires the action button to close the panel and start building or upgrading.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildOrUpgradeStandPanel : MonoBehaviour
{
    /// <summary>
    /// Every later step reads this mode, so the public ShowPanel should run only after an entry
    /// method has set it together with selectedStand.
    /// </summary>
    private StandPanel type;

    private Stand selectedStand;

    public void ShowBuildPanel(Stand selectedStand)
    {
        this.selectedStand = selectedStand;
        type = StandPanel.Build;
        ShowPanel();
    }

    public void ShowUpgradePanel(Stand selectedStand)
    {
        this.selectedStand = selectedStand;
        type = StandPanel.Upgrade;
        ShowPanel();
        // The upgrade-button hint is requested after the panel; the final callback passed in
        // ShowPanel hides it again.
        Tutorial.Instance.TryToShow(TutorialStep.UpgradeButton);
    }

    public void ShowPanel()
    {
        // The mode picks which Panel id the panel is registered under, so the close calls inside
        // the button handlers use that same id.
        PanelManager.Instance.ShowPanel(gameObject, "Stanowisko - " + selectedStand.standName, Background.LargeWithLines,
            type == StandPanel.Build ? Panel.BuildStand : Panel.UpgradeStand, true, Direction.Left, panel =>
            {
                if (type == StandPanel.Build && selectedStand.IsFirstStand())
                {
                    Tutorial.Instance.DisableButton(PanelManager.Instance.GetCloseButton(Panel.BuildStand), true);
                }
                
                // Must run before InformationInPanel, because the construction-time text reads
                // finalBuildingTimeInSeconds, which this call sets.
                if (type == StandPanel.Build)
                {
                    selectedStand.SetFinalBuildingTimeInSeconds();
                }
                
                InformationInPanel(selectedStand, panel);
                
                // This check does not depend on the mode, so for the first stand the nickname hint
                // is hidden and the delayed build-button hint is requested in both modes.
                if (selectedStand.IsFirstStand())
                {
                    Tutorial.Instance.TryToHide(TutorialStep.EnteringNick);
                    Tutorial.Instance.UpdateButtons(true);
                    StartCoroutine(Tutorial.Instance.TryToShowWithDelay(TutorialStep.BuildButton));
                }
                
            }, null, null, null, () =>
            {
                Tutorial.Instance.TryToHide(TutorialStep.UpgradeButton);
            });
    }

    private void InformationInPanel(Stand selectedStand, GameObject panel)
    {
        // The top level is maxLevel - 1; with maxLevel 3, level 2 and above count as maxed.
        bool isMaxLevel = selectedStand.level >= selectedStand.maxLevel - 1;
        // Build mode uses sprite 0, and upgrade mode uses the next level's sprite. At max level
        // the index steps back by one, so with maxLevel 3 both level 1 and level 2 show sprite 2.
        int index = type == StandPanel.Build ? 0 : selectedStand.level + 1;

        panel.transform.Find("Frame/Stand").GetComponent<Image>().sprite =
            Resources.LoadAll<Sprite>("Sprites/Stands/stand " + selectedStand.number)[index - (isMaxLevel ? 1 : 0)];

        panel.transform.Find("Content of description").GetComponent<TextMeshProUGUI>().text =
            LocalizationManager.GetTextTranslation(selectedStand.description);

        if (type == StandPanel.Build)
        {
            panel.transform.Find("Construction time").GetComponent<TextMeshProUGUI>().text =
                LocalizationManager.GetTextTranslation("Czas budowy") + " " + DisplayedLeftTime.WithSquareBrackets(selectedStand.finalBuildingTimeInSeconds);

            int buildingPrice = selectedStand.buildingPrice;
            panel.transform.Find("Construct button/Pay").GetComponent<TextMeshProUGUI>().text =
                $"{LocalizationManager.GetTextTranslation("Wybuduj")} {DisplayedAmount.GetDisplayedAmount(buildingPrice)} {Sprites.moneySprite}";

            Button constructButton = panel.transform.Find("Construct button").GetComponent<Button>();
            // The click handler closes the build panel before StartBuilding, then clears the
            // build-button hint for the first stand.
            constructButton.onClick.AddListener(() =>
                {
                    PanelManager.Instance.TryToClosePanel(Panel.BuildStand);

                    selectedStand.StartBuilding();

                    if (selectedStand.IsFirstStand())
                    {
                        Tutorial.Instance.TryToHide(TutorialStep.BuildButton);
                    }
                }
            );

            // A PayButton is added to the same button and stored on the stand, with the price
            // shown in the label.
            selectedStand.payButton = constructButton.gameObject.AddComponent<PayButton>();
            selectedStand.payButton.SetTypeAndPrice(PayButtonType.Money, buildingPrice);

        }

        else
        {
            // A stand without a worker contributes 0%, so the sum is the stand's accuracy alone.
            int workerChance = selectedStand.worker == null ? 0 : selectedStand.worker.characteristics.accuracy;
            int standChance = selectedStand.GetAccuracy();
            int sum = workerChance + standChance;
            // Percentages become slider values by dividing by 100: 30% from the worker plus 20%
            // from the stand sets the combined bar to 0.5.
            int maxValue = 100;

            string worker = LocalizationManager.GetTextTranslation("Pracownik");
            string stand = LocalizationManager.GetTextTranslation("Stanowisko");

            // Chance for the perfect part

            panel.transform.Find("Chance for the perfect part/Explanation/Worker percent").GetComponent<TextMeshProUGUI>().text = $"{worker} {workerChance}%";
            panel.transform.Find("Chance for the perfect part/Explanation/Stand percent").GetComponent<TextMeshProUGUI>().text = $"{stand} {standChance}%";
            panel.transform.Find("Chance for the perfect part/Explanation/Sum").GetComponent<Text>().text = "= " + sum + "%";

            panel.transform.Find("Chance for the perfect part/Progressbar stand").GetComponent<Slider>().value = (float) standChance / maxValue;
            panel.transform.Find("Chance for the perfect part/Progressbar stand and worker").GetComponent<Slider>().value = (float) sum / maxValue;
            // The handle previews the combined chance after an upgrade: 50% plus 10% added gives
            // 0.6.
            panel.transform.Find("Chance for the perfect part/Handle").GetComponent<Slider>().value =
                (float) (sum + selectedStand.accuracyAddedAfterUpgrade) / maxValue;
            panel.transform.Find("Chance for the perfect part/Added percent").GetComponent<Text>().text =
                !isMaxLevel ? "+" + selectedStand.accuracyAddedAfterUpgrade + "%" : string.Empty;

            // Work station inspection
            
            panel.transform.Find("Work station inspection/Progressbar").GetComponent<Slider>().value =
                (float) selectedStand.durablityMin / selectedStand.durablityMinMaximumValue;
            panel.transform.Find("Work station inspection/Progressbar/Fill Area/Fill/Span").GetComponent<Text>().text =
                selectedStand.durablityMin.ToString();

            // At max level the preview handle is hidden rather than moved, and the added-span text
            // is left empty.
            Slider handleWorkTime = panel.transform.Find("Work station inspection/Handle").GetComponent<Slider>();
            if (!isMaxLevel)
            {
                handleWorkTime.value =
                    (float) (selectedStand.durablityMin + selectedStand.durabilityMinAddedAfterUpgrade) / selectedStand.durablityMinMaximumValue;
            }
            else
            {
                handleWorkTime.gameObject.SetActive(false);
            }

            panel.transform.Find("Work station inspection/Added span").GetComponent<Text>().text =
                !isMaxLevel ? "+" + selectedStand.durabilityMinAddedAfterUpgrade : string.Empty;

            // Below max level the text joins an upgrade-time label, the next level number and that
            // level's time in brackets. At max level only the level label and number remain.
            panel.transform.Find("Upgrade time").GetComponent<TextMeshProUGUI>().text = (!isMaxLevel ? LocalizationManager.GetTextTranslation("Czas modernizacji") + " " : string.Empty) +
                                                                             LocalizationManager.GetTextTranslation("poziom") + " " + (selectedStand.level + 1) +
                                                                             (!isMaxLevel
                                                                                 ? ": " + DisplayedLeftTime.WithSquareBrackets(UpgradeTimeAndPrice.Instance.GetStandUpgradeTime(selectedStand.level + 1))
                                                                                 : string.Empty);

            // button for upgrade stand
            selectedStand.upgradingPrice = UpgradeTimeAndPrice.Instance.GetStandUpgradePrice(selectedStand.level + 1);
            // The level + 1 price was already stored on the stand, even at max level, but at max
            // level the label shows the translated MAX instead.
            panel.transform.Find("Upgrade button/Pay").GetComponent<TextMeshProUGUI>().text = !isMaxLevel
                ? $"{LocalizationManager.GetTextTranslation("Ulepsz")} {DisplayedAmount.GetDisplayedAmount(selectedStand.upgradingPrice)} {Sprites.moneySprite}" : LocalizationManager.GetTextTranslation("MAX");

            Button upgradeButton = panel.transform.Find("Upgrade button").GetComponent<Button>();
            // Only below max level does the button get a click handler and a PayButton; at max
            // level it is made non-interactable.
            if (!isMaxLevel)
            {
                upgradeButton.onClick.AddListener(() =>
                {
                    PanelManager.Instance.TryToClosePanel(Panel.UpgradeStand);
                    selectedStand.StartUpgrading();
                });

                selectedStand.payButton = upgradeButton.gameObject.AddComponent<PayButton>();
                selectedStand.payButton.SetTypeAndPrice(PayButtonType.Money, selectedStand.upgradingPrice);
            }
            else
            {
                upgradeButton.interactable = false;
            }
        }
    }
}
