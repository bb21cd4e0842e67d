/*
 * Runs the crystal shop. Start builds the product map and starts the top-bar free-crystals
 * countdown. Show opens the panel through PanelManager, whose callback fills the offer cards and
 * wires their IAP buttons, the ad offer and the redeem card. A purchase adds the amount found from
 * the product id, and a failure swaps the cards for an error text. Each watched ad grants 25
 * crystals, and every third one sets a cooldown in the shared BuyingCrystalsData, which drives
 * both countdown coroutines and is saved after each ad. InformationInPanel must run before
 * UpdateWaitTime or OnCodeRewardCannotBeCollected, which use the panel references it sets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using TMPro;

public class BuyingCrystalsPanel : Singleton<BuyingCrystalsPanel>
{
    [SerializeField] private Button freeCrystals;
    [SerializeField] private TextMeshProUGUI freeCrystalsText;
    private BuyingCrystalsPanelUI buyingCrystalsPanelUI;

    public const int freeCrystalsReward = 25;
    public const double freeAdWaitTimeInHours = 2;
    /// <summary>
    /// One yield object shared by both countdown coroutines, so each refreshes its text once a
    /// minute.
    /// </summary>
    public readonly WaitForSeconds freeCrystalsButtonUpdateFrequency = new WaitForSeconds(60); // Czas aktualizacji przycisku free crystals
    private GameObject offersContainer;
    private GameObject errorMessage;
    private Button redeemCode;
    /// <summary>
    /// Number of ads that may be watched before a cooldown starts; adWasWatched is compared against
    /// it.
    /// </summary>
    private const float freeCrystalsWithoutDelayLimit = 3;

    /// <summary>
    /// Maps crystal amount to store product id, e.g. 850 to "850crystals".
    /// </summary>
    private Dictionary<int, string> products = new Dictionary<int, string>();
    private BuyingCrystalsData data;
    private float _hideIAPWindowDelay = 0.1f;
    private readonly Vector3 freeTextRotation = new Vector3(0, 0, 20);
    private readonly float freeTextAnimationDuration = 2;

    void Start()
    {
        data = Player.Instance.buyingCrystalsData;

        List<int> amountOfCrystalsToBuy = new List<int> { 250, 850, 2000, 5000, 12000, 35000 };
        foreach (int amount in amountOfCrystalsToBuy)
        {
            products.Add(amount, amount + "crystals");
        }

        // Started whatever the state: if no cooldown is pending, the loop is skipped and the
        // button becomes interactable with "FREE" at once.
        StartCoroutine(UpdateFreeCrystalsButton());
        // Przy niskim stosunku ekranu przesuwamy w dół przycisk czasowych kryształów
        if (CameraSettings.Instance.IsScreenAspectLow()) MoveFreeCrystalsButtonDown();
    }

    void MoveFreeCrystalsButtonDown()
    {
        // Aby nie nakładał się na karty kryształów 
        RectTransform rectTransform = freeCrystals.GetComponent<RectTransform>();
        rectTransform.localPosition -= new Vector3(0, 419.5001f);
    }

    public bool IsInitialized()
    {
        // Until Unity IAP's codeless store listener finishes initialising, the panel shows an
        // error instead of offers.
        return CodelessIAPStoreListener.initializationComplete;
    }

    public void Show()
    {
        // Jeżeli nie ma internetu to pokazuje się komunikat o braku internetu
        if (NoInternetConnection.Instance.isOnline == false)
        {
            // While offline the panel isn't opened at all; the no-internet notice is shown
            // instead.
            NoInternetConnection.Instance.OnNoInternetConnection(true);
            return;
        }

        PanelManager.Instance.ShowPanel(
            gameObject,
            "Kup kryształy",
            Background.Large,
            Panel.BuyingCrystals,
            true,
            Direction.Right,
            (GameObject panel) =>
            {
                // Any exception while filling the panel, such as a missing child or more offer
                // cards than products, closes it and shows the server-problem panel with its
                // wrong-date message.
                try
                {
                    InformationInPanel(panel);
                }
                catch
                {
                    // Jeżeli nie udało się załadować i skonfigurować okna
                    // Zamykam je i pokazuje się błąd
                    PanelManager.Instance.TryToClosePanel(Panel.BuyingCrystals);
                    ProblemWithServer.showWrongDateInformation = true;
                    ProblemWithServer.Instance.TryToShowPanel();
                }
            },
            null,
            null,
            null,
            null,
            false,
            false,
            false,
            true
        );

        // The analytics flag is true when the Bonuses panel is not visible as the shop opens.
        AnalyticsEvents.EventsManagerMethods.OnBuyingCrystalsPanelWasShown(PanelManager.Instance.IsPanelVisible(Panel.Bonuses) == false);
    }

    private void InformationInPanel(GameObject panel)
    {
        buyingCrystalsPanelUI = panel.GetComponent<BuyingCrystalsPanelUI>();
        offersContainer = panel.transform.Find("Offers container").gameObject;
        errorMessage = panel.transform.Find("Error message").gameObject;

        if (IsInitialized())
        {
            // ładowanie kart zależnie od podanych produktów
            foreach (Transform offer in offersContainer.transform)
            {
                // The card at sibling index i gets the i-th key of products, so cards must be
                // ordered 250 to 35000; a seventh card would throw and end in Show's catch.
                int amount = products.Keys.ToList()[offer.GetSiblingIndex()];
                offer.transform.Find("Amount of crystals").GetComponent<TextMeshProUGUI>().text = DisplayedAmount.GetDisplayedAmountWithSpaces(amount) + Sprites.crystalsSprite;

                GameObject buyButton = offer.transform.Find("Buy").gameObject;
                IAPButton iapButton = buyButton.GetComponent<IAPButton>();
                iapButton.onPurchaseComplete.AddListener(OnPurchaseSucceed);
                iapButton.onPurchaseFailed.AddListener(OnPurchaseFailed);
            }

            // An endless yoyo tween rocks the free label to 20 degrees and back, taking 2 s each
            // way.
            buyingCrystalsPanelUI.freeTextContainer.transform.DORotate(freeTextRotation, freeTextAnimationDuration).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuart);
            // Wideo ofertę
            buyingCrystalsPanelUI.adOffer.amountOfCrystals.text = freeCrystalsReward + " " + Sprites.crystalsSprite;
            buyingCrystalsPanelUI.adOffer.buy.onClick.AddListener(FreeCrystals);

            // During a cooldown the ad buy button is hidden, and UpdateWaitTime shows the
            // countdown until it ends.
            if(CanReceiveFreeCrystals() == false)
            {
                buyingCrystalsPanelUI.adOffer.buy.gameObject.SetActive(false);
                StartCoroutine(UpdateWaitTime());
            }

            // Karta na kod
            redeemCode = panel.transform.Find("Redeem code").GetComponent<Button>();
            if (RedeemCode.Instance.CanRewardBeCollected())
            {
                redeemCode.onClick.AddListener(RedeemCode.Instance.ShowPanel);
            }
            else
            {
                OnCodeRewardCannotBeCollected();
            }

        }
        else
        {
            // If the store isn't ready, the offers are hidden and a translated connection error
            // replaces them, with no listeners attached.
            offersContainer.SetActive(false);
            errorMessage.SetActive(true);
            errorMessage.GetComponent<Text>().text = LocalizationManager.GetTextTranslation("Nie udało się połączyć ze sklepem");
        }
    }

    public void OnPurchaseSucceed(Product product)
    {
        string productName = product.definition.id;
        // Reverse lookup by product id, e.g. "2000crystals" gives 2000. An unknown id yields the
        // default pair, so 0 crystals are added.
        int amount = products.FirstOrDefault(p => p.Value == productName).Key;
        Player.AddCrystals(amount, AnalyticsEvents.SourceOfCrystalEarnings.Bought);
        EarningsAnimatorManager.Instance.PlayCurrencyEarnAnimation(amount, PositionsConverter.GetMousePosition(), CurrencyAnimType.Crystals, CanvasType.AboveUI);
    }

    public void OnCodeRewardCannotBeCollected()
    {
        redeemCode.gameObject.SetActive(false);

        // Oddalenie karty z kryształami od dołu okna o wysokość przycisku
        float downOffset = 23.5f;
        // Lowering offsetMin.y by 23.5 moves the container's bottom edge down into the space the
        // hidden redeem card used.
        offersContainer.GetComponent<RectTransform>().offsetMin -= new Vector2(0, downOffset);
    }

    public void OnPurchaseFailed(Product p, PurchaseFailureReason reason)
    {
        // An empty DOTween sequence acts as a 0.1 s timer before the offers are replaced by the
        // failure message.
        DOTween.Sequence().SetDelay(_hideIAPWindowDelay).OnComplete(() =>
        {
            offersContainer.SetActive(false);
            errorMessage.SetActive(true);
            errorMessage.GetComponent<Text>().text = LocalizationManager.GetTextTranslation("Nie udało się zakupić kryształów");
        });
    }

    public void FreeCrystalsButtonWasPressed()
    {
        AnalyticsEvents.EventsManagerMethods.OnFreeCrystalsButtonWasPressed();
    }

    /// <summary>
    /// Darmowe kryształy
    /// </summary>
    public void FreeCrystals()
    {
        // The reward is given only in the ShowAd callback. Example: adWasWatched at 2 becomes 3
        // and reaches the limit, so it resets to 0 and the next claim is set 2 hours ahead. With
        // Testing shorterTime it is 2 minutes, since AddMinutes gets the same constant. The first
        // and second ads set no cooldown.
        Ads.Instance.ShowAd(() =>
        {
            Player.AddCrystals(freeCrystalsReward, AnalyticsEvents.SourceOfCrystalEarnings.Ad);
            EarningsAnimatorManager.Instance.PlayCurrencyEarnAnimation(freeCrystalsReward, PositionsConverter.GetMousePosition(), CurrencyAnimType.Crystals, CanvasType.AboveUI);

            data.adWasWatched++;
            bool receivedManyFreeCrystals = data.adWasWatched >= freeCrystalsWithoutDelayLimit;
            // Jeżeli wyświetlimy wiele razy limit wideaa to zwiększamy czas należności
            if (receivedManyFreeCrystals)
            {
                // The count starts again for the ads after this cooldown.
                data.adWasWatched = 0;
                if (Testing.Instance.shorterTime) data.canReceiveFreeCrystals = Player.DateTimeUtcNow().AddMinutes(freeAdWaitTimeInHours);
                else data.canReceiveFreeCrystals = Player.DateTimeUtcNow().AddHours(freeAdWaitTimeInHours);
                // Restarts the top-bar countdown, whose earlier run ended once claims were
                // allowed.
                StartCoroutine(UpdateFreeCrystalsButton());
                // The shop's offer shows the wait only while the shop is open (the top bar button
                // watches ads without it); the shop shows it itself when opened.
                if (buyingCrystalsPanelUI != null)
                {
                    StartCoroutine(UpdateWaitTime());
                }
            }
            // Saved after every ad, so both the counter and any new cooldown persist.
            Player.Instance.SaveBuyingCrystals(data);
            AnalyticsEvents.EventsManagerMethods.OnAdWasWatched("Zakładka kupowanie kryształów - darmowe kryształy");
        }, true);
    }

    /// <summary>
    /// Aktualizacja wideo oferty
    /// </summary>
    public IEnumerator UpdateWaitTime()
    {
        buyingCrystalsPanelUI.adOffer.buy.gameObject.SetActive(false);
        buyingCrystalsPanelUI.adOfferWaitTime.gameObject.SetActive(true);

        // Checked once a minute, so the buy button can reappear up to 60 s after the cooldown
        // ends.
        while (CanReceiveFreeCrystals() == false)
        {
            buyingCrystalsPanelUI.adOfferWaitTime.text = LocalizationManager.GetTextTranslation("Czas oczekiwania:") + "\n" + GetAdWaitTime();
            yield return freeCrystalsButtonUpdateFrequency;
        }
        buyingCrystalsPanelUI.adOfferWaitTime.gameObject.SetActive(false);
        buyingCrystalsPanelUI.adOffer.buy.gameObject.SetActive(true);
    }

    /// <summary>
    /// Updatuje przycisk darmowe kryształy po jakimś czasie
    /// Jeżeli wyświetlony 3 razy filmik
    /// </summary>
    private IEnumerator UpdateFreeCrystalsButton()
    {
        // Disabled first, and re-enabled with "FREE" only once the loop finds the cooldown has
        // passed.
        freeCrystals.interactable = false;

        while (CanReceiveFreeCrystals() == false)
        {
            freeCrystalsText.text = GetAdWaitTime();
            yield return freeCrystalsButtonUpdateFrequency;
        }
        freeCrystals.interactable = true;
        freeCrystalsText.text = "FREE";
    }

    public bool CanReceiveFreeCrystals() 
    {
        // An unset DateTime is DateTime.MinValue, which is never later than now, so it counts as
        // allowed.
        return data.canReceiveFreeCrystals <= Player.DateTimeUtcNow();
    }

    public string GetAdWaitTime()
    {
        // Passes the time until canReceiveFreeCrystals in seconds to the hours-and-minutes
        // formatter, e.g. 5400 when 1.5 hours remain.
        return DisplayedLeftTime.WithoutSquareBracketsAndWithoutZerosOnlyHoursAndMinutes((float)(data.canReceiveFreeCrystals - Player.DateTimeUtcNow()).TotalSeconds);
    }
}
