/*
 * Fills in and wires up one upgrade panel, for either the parking or the storehouse. Each of the
 * two Show methods records which building is meant and opens the panel through PanelManager. The
 * panel's open callback fills it from that building's singleton and tries the UpgradeButton
 * tutorial step; closing the panel hides that step. Both branches show an image, a bar, the
 * upgrade time and the price. At the final level they show MAX and disable the button instead. The
 * parking bar is scaled between two era capacity limits taken from GetMaxCapacityInProgressbar,
 * while the storehouse bar shows raw material preparing time.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeParkingOrStorehouse : MonoBehaviour
{
    /// <summary>
    /// Set by the Show methods and read again inside the open callback, so a direct call to
    /// ShowPanel uses whichever building was chosen last.
    /// </summary>
    UpgradeBuildingType type;

    public void ShowUpgradeParkingPanel()
    {
        type = UpgradeBuildingType.Parking;
        ShowPanel();
    }

    public void ShowUpgradeStorehousePanel()
    {
        type = UpgradeBuildingType.Storehouse;
        ShowPanel();
    }

    public void ShowPanel()
    {
        // Title, background and panel id all follow type. The tutorial step is tried only after
        // the panel has been filled.
        Singleton<PanelManager>.Instance.ShowPanel(gameObject, type == UpgradeBuildingType.Parking ? "Parking" : "Magazyn", Background.LargeWithLines, type == UpgradeBuildingType.Parking ? Panel.UpgradeParking : Panel.UpgradeStorehouse,
             true, Direction.Left, panel =>
             {
                 InformationInPanel(panel);
                 Singleton<Tutorial>.Instance.TryToShow(TutorialStep.UpgradeButton);
             }, onClosePanel: () =>
             {
                 Singleton<Tutorial>.Instance.TryToHide(TutorialStep.UpgradeButton);
             });
    }

    private void InformationInPanel(GameObject panel)
    {
        if (type == UpgradeBuildingType.Parking)
        {
            // True at the final level; for example, level 4 with maxLevel 5. The panel then shows
            // no handle, no added spots and no price.
            bool lastUpgrade = Singleton<Parking>.Instance.level >= Singleton<Parking>.Instance.maxLevel - 1;
            // The thumbnail index is the appearance level for level + 2, minus 2, and minus one
            // more at the final level.
            panel.transform.Find("Frame/Stand").GetComponent<Image>().sprite = Resources.LoadAll<Sprite>("Sprites/Parking/Thumbnails of parkings") [Singleton<Parking>.Instance.appearance.GetParkingAppearanceLevel(Singleton<Parking>.Instance.level + 2) - 2 - (lastUpgrade ? 1 : 0)];
            panel.transform.Find("Content of description").GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation("Są tu parkowane wszystkie wyprodukowane pojazdy, które zjechały z twojej linii produkcyjnej.");

            // The bar spans the current era. With limits [10, 30, 60] and 15 spots, the max is 30
            // and the previous limit 10, so the value is (15 - 10) / (30 - 10) = 0.25. At the
            // final level the range is 0 to the spot count, so the bar is full.
            int maxBarCapacity = lastUpgrade ? Singleton<Parking>.Instance.parkingSpotsNumber : GetMaxCapacityInProgressbar(false);
            int previousMaxBarCapacity = lastUpgrade ? 0 : GetMaxCapacityInProgressbar(true);
            int currentValue = Singleton<Parking>.Instance.parkingSpotsNumber - previousMaxBarCapacity;
            int maxValue = maxBarCapacity - previousMaxBarCapacity;

            panel.transform.Find("Progressbar").GetComponent<Slider>().value = (float)currentValue / maxValue;

            var handle = panel.transform.Find("Handle").GetComponent<Slider>();
            if (lastUpgrade == false)
            {
                // The handle marks where the bar would be after one upgrade. With 5 added spots,
                // (5 + 5) / 20 = 0.5.
                handle.value = (float)(currentValue + Singleton<Parking>.Instance.spotsAddedAfterEachUpgrade) / maxValue;
            }
            else
            {
                handle.gameObject.SetActive(false);
            }

            panel.transform.Find("Progressbar/Fill Area/Fill/Current parking capacity").GetComponent<Text>().text = Singleton<Parking>.Instance.parkingSpotsNumber.ToString();
            panel.transform.Find("Added parking capacity").GetComponent<Text>().text = lastUpgrade == false ? "+" + Singleton<Parking>.Instance.spotsAddedAfterEachUpgrade.ToString() : string.Empty;
            // Translated upgrade-time heading, then level + 1 and the bracketed time for the next
            // level. At the final level only the level text is shown.
            panel.transform.Find("Upgrade time").GetComponent<TextMeshProUGUI>().text = (lastUpgrade == false ? LocalizationManager.GetTextTranslation("Czas modernizacji") + " " : string.Empty) + LocalizationManager.GetTextTranslation("poziom") + " " + (Singleton<Parking>.Instance.level + 1).ToString() +
                 (lastUpgrade == false ? ": " + DisplayedLeftTime.WithSquareBrackets(UpgradeTimeAndPrice.Instance.GetParkingAndStorehouseUpgradeTime(Singleton<Parking>.Instance.level + 1, UpgradeBuildingType.Parking)) : string.Empty);

            // The price is stored on the Parking singleton and then passed to PayButton, so the
            // label and the button use the same figure.
            Singleton<Parking>.Instance.upgradingPrice = UpgradeTimeAndPrice.Instance.GetParkingAndStorehouseUpgradePrice(Singleton<Parking>.Instance.level + 1);
            panel.transform.Find("Upgrade button/Pay").GetComponent<TextMeshProUGUI>().text = lastUpgrade == false ? LocalizationManager.GetTextTranslation("Ulepsz") + " " + DisplayedAmount.GetDisplayedAmount(Singleton<Parking>.Instance.upgradingPrice) + " " + Sprites.moneySprite : LocalizationManager.GetTermTranslation("MAX");

            var upgradeButton = panel.transform.Find("Upgrade button").GetComponent<Button>();
            if (lastUpgrade == false)
            {
                // Closes the panel first, then starts the upgrade.
                upgradeButton.onClick.AddListener(() =>
                {
                    Singleton<PanelManager>.Instance.TryToClosePanel(Panel.UpgradeParking);
                    Singleton<Parking>.Instance.StartUpgrading();
                });
                var payButton = upgradeButton.gameObject.AddComponent<PayButton>();
                payButton.SetTypeAndPrice(PayButtonType.Money, Singleton<Parking>.Instance.upgradingPrice);
            }
            else
            {
                // At the final level the button stays visible with MAX as its text but can't be
                // pressed.
                upgradeButton.interactable = false;
            }
        }
        else
        {
            bool lastUpgrade = Singleton<Storehouse>.Instance.level >= Singleton<Storehouse>.Instance.maxLevel - 1;
            // Sprite for level + 1, or for the current level at the final level.
            panel.transform.Find("Frame/Stand").GetComponent<Image>().sprite = Singleton<Storehouse>.Instance.appearance.GetStorehouseSprite(Singleton<Storehouse>.Instance.level + 1 - (lastUpgrade ? 1 : 0));
            panel.transform.Find("Content of description").GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation("Składowane są tu wszystkie surowce, które będą potrzebne do produkcji podzespołów pojazdu.");

            int maxBarCapacity = lastUpgrade ? Singleton<Storehouse>.Instance.capacity : GetMaxCapacityInProgressbar(false);
            int previousMaxBarCapacity = lastUpgrade ? 0 : GetMaxCapacityInProgressbar(true);
            int currentValue = Singleton<Storehouse>.Instance.capacity - previousMaxBarCapacity;
            int maxValue = maxBarCapacity - previousMaxBarCapacity;

            float preparingTime = Singleton<Subassemblies>.Instance.GetTimeOfPreparingRawMaterial();
            // This bar shows preparing time, not capacity. With a start time of 10 s and 4 s now,
            // it fills to 1 - 4 / 10 = 0.6.
            panel.transform.Find("Progressbar").GetComponent<Slider>().value = 1 - preparingTime / Subassemblies.startTimeOfPreparingRawMaterial;
            panel.transform.Find("Progressbar/Fill Area/Fill/Current storehouse work time").GetComponent<Text>().text = DisplayedAmount.Get(preparingTime) + "s";
            panel.transform.Find("Upgrade time").GetComponent<TextMeshProUGUI>().text = (lastUpgrade == false ? LocalizationManager.GetTextTranslation("Czas modernizacji") + " " : string.Empty) + LocalizationManager.GetTextTranslation("poziom") + " " + (Singleton<Storehouse>.Instance.level + 1).ToString() +
                (lastUpgrade == false ? ": " + DisplayedLeftTime.WithSquareBrackets(UpgradeTimeAndPrice.Instance.GetParkingAndStorehouseUpgradeTime(Singleton<Storehouse>.Instance.level + 1, UpgradeBuildingType.Storehouse)) : string.Empty);

            // Stored on the Storehouse singleton and passed to PayButton, the same way as for the
            // parking.
            Singleton<Storehouse>.Instance.upgradingPrice = UpgradeTimeAndPrice.Instance.GetParkingAndStorehouseUpgradePrice(Singleton<Storehouse>.Instance.level + 1);
            panel.transform.Find("Upgrade button/Pay").GetComponent<TextMeshProUGUI>().text = lastUpgrade == false ? LocalizationManager.GetTextTranslation("Ulepsz") + " " + DisplayedAmount.GetDisplayedAmount(Singleton<Storehouse>.Instance.upgradingPrice) + " " + Sprites.moneySprite : LocalizationManager.GetTextTranslation("MAX");

            var upgradeButton = panel.transform.Find("Upgrade button").GetComponent<Button>();
            if (lastUpgrade == false)
            {
                upgradeButton.onClick.AddListener(() =>
                {
                    Singleton<PanelManager>.Instance.TryToClosePanel(Panel.UpgradeStorehouse);
                    Singleton<Storehouse>.Instance.StartUpgrading();
                });
                var payButton = upgradeButton.gameObject.AddComponent<PayButton>();
                payButton.SetTypeAndPrice(PayButtonType.Money, Singleton<Storehouse>.Instance.upgradingPrice);
            }
            else
            {
                upgradeButton.interactable = false;
            }
        }
    }

    int GetMaxCapacityInProgressbar(bool previousMaxCapacity)
    {
        // Finds the first era limit above the current capacity. With limits [10, 30, 60], a
        // capacity of 30 stops at i = 2, which gives 60, or 30 for the previous limit. The loop
        // needs the capacity to stay below the last limit, and the previous lookup needs the
        // capacity to have reached the first limit.
        int i = 0;
        if (type == UpgradeBuildingType.Storehouse)
        {
            while (Singleton<Storehouse>.Instance.capacity >= Singleton<Storehouse>.Instance.maxCapacitiesOnEraChange[i])
            {
                i++;
            }
            return Singleton<Storehouse>.Instance.maxCapacitiesOnEraChange[i - (previousMaxCapacity ? 1 : 0)];
        }
        else
        {
            while (Singleton<Parking>.Instance.parkingSpotsNumber >= Singleton<Parking>.Instance.maxCapacitiesOnEraChange[i])
            {
                i++;
            }
            return Singleton<Parking>.Instance.maxCapacitiesOnEraChange[i - (previousMaxCapacity ? 1 : 0)];
        }
    }
}
