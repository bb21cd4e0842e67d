/*
 * Tracks how many offline-earning boxes the player owns (One, Two or All) and drives the panel
 * that shows and sells them. data is the player's RawMaterialsData object taken in Start, so
 * changes here alter that object before Save persists it. ShowPanel sets up the panel for the
 * current state: the second box is bought with in-game money, and all boxes through a purchase
 * button whose completion calls BuyAllBoxes. The state also sets the offline earning cap, which
 * the getters report in hours and in seconds.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

public class RawMaterialsData
{
    public RawMaterialBoxes rawMaterialBoxes;
}

public class RawMaterials : Singleton<RawMaterials>
{
    /// <summary>
    /// Upper bound for AnimateBoxes after the all-boxes purchase, so the panel's boxes list needs
    /// at least this many entries.
    /// </summary>
    public const int maxBoxes = 10;

    private RawMaterialsPanelUI rawMaterialsPanelUI;
    private RawMaterialsData data;

    private int selectedAmount = 1;

    private const int moneyPriceForSecondBox = 5000;

    /// <summary>
    /// Offline cap in hours once all boxes are owned; it is also shown in the panel text.
    /// </summary>
    private const int maxHours = 10;

    private const float pulseTime = 0.5f;
    private const float pulseScale = 1.25f;

    private List<int> rawMaterialAmountToAnimate = new List<int>();
    /// <summary>
    /// A single cached wait object, reused between box pulses.
    /// </summary>
    private readonly WaitForSeconds pulseFrequency = new WaitForSeconds(0.25f);

    #region Unity Methods
    private void Start()
    {
        data = Player.Instance.rawMaterialsData;
    }
    #endregion

    #region Raw Materials Panel UI
    public void ShowPanel(bool showAnimation, bool onlyOnePanelCanBeVisibleAtATime = false)
    {
        // The second delegate closes the panel and builds it again without animation, so the first
        // delegate runs again against the current box state.
        PanelManager.Instance.ShowPanel(gameObject, "Przychód offline", Background.Large, Panel.RawMaterials, showAnimation, Direction.Right,
            delegate (GameObject panel)
            {
                rawMaterialsPanelUI = panel.GetComponent<RawMaterialsPanelUI>();

                switch (data.rawMaterialBoxes)
                {
                    case RawMaterialBoxes.One:
                        {
                            // With one box the cap reads 1 h, and the buy button is priced with
                            // moneyPriceForSecondBox in money.
                            SetMaxAwayTime(rawMaterialsPanelUI.maxAwayTime, 1);

                            rawMaterialsPanelUI.buySecondBoxButton.GetComponent<PayButton>().SetTypeAndPrice(PayButtonType.Money, moneyPriceForSecondBox);
                            rawMaterialsPanelUI.buySecondBoxButton.onClick.AddListener(BuySecondBox);
                        }
                        break;
                    case RawMaterialBoxes.Two:
                        {
                            // boxes[1] is the second box; boxes[0] is not changed here.
                            rawMaterialsPanelUI.boxes[1].Show(1);

                            SetMaxAwayTime(rawMaterialsPanelUI.maxAwayTime, 2);

                            rawMaterialsPanelUI.buySecondBoxButton.gameObject.SetActive(false);
                            rawMaterialsPanelUI.buyAllBoxesButton.gameObject.SetActive(true);

                            rawMaterialsPanelUI.buyAllBoxesButton.onPurchaseComplete.AddListener(BuyAllBoxes);
                            // The purchase button is usable only once the crystal shop reports
                            // that it is initialized.
                            rawMaterialsPanelUI.buyAllBoxesButton.GetComponent<UnityEngine.UI.Button>().interactable = BuyingCrystalsPanel.Instance.IsInitialized();
                        }
                        break;
                    case RawMaterialBoxes.All:
                        {
                            AllBoxesState(false);
                        }
                        break;
                    default:
                        break;
                }
            },
            delegate (GameObject panel)
            {
                PanelManager.Instance.TryToClosePanel(Panel.RawMaterials);
                ShowPanel(false);
            },
            null, null, null,
            false, false, onlyOnePanelCanBeVisibleAtATime, showAnimation);
    }

    /// <summary>
    /// With onBought true, ShowAllBoxes is skipped, because BuyAllBoxes reveals the boxes one by
    /// one through AnimateBoxes instead.
    /// </summary>
    private void AllBoxesState(bool onBought)
    {
        if (!onBought)
        {
            ShowAllBoxes();
        }

        SetMaxAwayTime(rawMaterialsPanelUI.maxAwayTime, maxHours);

        rawMaterialsPanelUI.arrows.SetActive(false);
        rawMaterialsPanelUI.buySecondBoxButton.gameObject.SetActive(false);
    }

    private void BuySecondBox()
    {
        // The state is set and saved before the panels refresh, so the rebuilt panels already see
        // Two.
        Player.SubtractMoney(moneyPriceForSecondBox);

        data.rawMaterialBoxes = RawMaterialBoxes.Two;

        Save();

        PanelManager.Instance.TryToRefreshPanel(Panel.RawMaterials);
        PanelManager.Instance.TryToRefreshPanel(Panel.Scientists);

        // AnimateBoxes(1, 2) pulses only boxes[1].
        StartCoroutine(AnimateBoxes(2 - 1, 2));

        AnalyticsEvents.EventsManagerMethods.OnSecondBoxWasBought();
    }

    public void BuyAllBoxes(Product product)
    {
        data.rawMaterialBoxes = RawMaterialBoxes.All;

        Save();

        // The purchase can complete while this panel is closed. The new state is already saved, so
        // only the UI work is skipped.
        if (!PanelManager.Instance.IsPanelVisible(Panel.RawMaterials))
        {
            return;
        }

        ShowHideGameObject.Instance.HideGameObject(rawMaterialsPanelUI.buyAllBoxesButton.gameObject);
        AllBoxesState(true);

        // Pulses boxes[2] through boxes[9], one every 0.25 s. The first two boxes are already
        // visible from the Two state.
        StartCoroutine(AnimateBoxes(3 - 1, maxBoxes));

        PanelManager.Instance.TryToRefreshPanel(Panel.Scientists);
    }

    private void Save()
    {
        Player.Instance.SaveRawMaterials(data);
    }

    private void ShowAllBoxes()
    {
        for (int i = 0; i < rawMaterialsPanelUI.boxes.Count; i++)
        {
            rawMaterialsPanelUI.boxes[i].Show(1);
        }
    }

    /// <summary>
    /// Goes from first up to but not including last. Each box scales to 1.25 and back in a two-loop
    /// yoyo of 0.5 s per leg, and is shown at the same moment.
    /// </summary>
    private IEnumerator AnimateBoxes(int first, int last)
    {
        for (int box = first; box < last; box++)
        {
            rawMaterialsPanelUI.boxes[box].transform.DOScale(new Vector3(pulseScale, pulseScale), pulseTime).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutSine);

            rawMaterialsPanelUI.boxes[box].Show(1);

            yield return pulseFrequency;
        }
    }
    #endregion

    #region Methods
    private void SetMaxAwayTime(TextMeshProUGUI text, int hours)
    {
        text.text = I2.Loc.LocalizationManager.GetTextTranslation("Maksymalny czas zarobku offline:") + " <color=" + SharedData.lightGreen + ">" + hours + "h</color>";
    }

    /// <summary>
    /// True while the player has One or Two boxes.
    /// </summary>
    public bool ShouldResetData()
    {
        return data.rawMaterialBoxes != RawMaterialBoxes.All;
    }

    public int GetMaxOfflineTime()
    {
        // For example, Two boxes give 2 * 3600 = 7200 s and All gives 10 * 3600 = 36000 s. Any
        // other state gives 0.
        int secondsInHours = 3600;

        switch (data.rawMaterialBoxes)
        {
            case RawMaterialBoxes.One:
                {
                    return secondsInHours;
                }
            case RawMaterialBoxes.Two:
                {
                    return 2 * secondsInHours;
                }
            case RawMaterialBoxes.All:
                {
                    return maxHours * secondsInHours;
                }
            default:
                {
                    return 0;
                }
        }
    }

    /// <summary>
    /// Returns the same cap as GetMaxOfflineTime, in whole hours.
    /// </summary>
    public int GetMaxOfflineTimeInHours()
    {
        switch (data.rawMaterialBoxes)
        {
            case RawMaterialBoxes.One:
                {
                    return 1;
                }
            case RawMaterialBoxes.Two:
                {
                    return 2;
                }
            case RawMaterialBoxes.All:
                {
                    return maxHours;
                }
            default:
                {
                    return 0;
                }
        }
    }

    public RawMaterialBoxes GetState()
    {
        return data.rawMaterialBoxes;
    }

    public bool AllBoxesWereBought()
    {
        return data.rawMaterialBoxes == RawMaterialBoxes.All;
    }
    #endregion
}
