/*
 * Builds the merchant's offer. It picks a random set of parked cars, drops those already driving
 * away, prices the rest and shows a panel with the count. Yes closes the panel and sells the cars
 * for that price. Either way the close handler hides the merchant so that its next visit gets
 * scheduled.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MerchantPanel : Singleton<MerchantPanel> {

    [HideInInspector]
    public bool isVisible;

    List<ParkingCar> parkingCars;


    long price;

    public void ShowPanel() {
        // Passes a random float between 0.1 and 0.5 to Parking to choose the cars on offer.
        parkingCars = Singleton<Parking>.Instance.GetRandomParkingCars(Random.Range(.1f, .5f));
        // Cars already sold and driving away were paid for then, so they are not bought again.
        parkingCars.RemoveAll(car => car.data.isMovingAway);
        // The price is computed after the filter, so it covers only the cars that will actually be
        // sold.
        price = Singleton<Parking>.Instance.GetPriceOfCars(parkingCars);

        Singleton<PanelManager>.Instance.ShowPanel(gameObject, "Oferta", Background.LargeMovedToLeft, Panel.Merchant, true, Direction.Left,
        (GameObject panel) => {
            panel.transform.Find("Offer").GetComponent<TextMeshProUGUI>().text = GetOfferText();

            // Closes the panel first, then pays out and sells the cars.
            panel.transform.Find("Yes").GetComponent<Button>().onClick.AddListener(() => {
                Singleton<PanelManager>.Instance.TryToClosePanel(Panel.Merchant);
                AcceptOffer();
            });

            panel.transform.Find("No").GetComponent<Button>().onClick.AddListener(() => {
                Singleton<PanelManager>.Instance.TryToClosePanel(Panel.Merchant);
            });

        }, null, null, null, OnClosePanel);

        isVisible = true;
    }

    string GetOfferText() {
        string text = LocalizationManager.GetTextTranslation("Widzę, że na twoim parkingu zalega trochę samochodów. Jeśli potrzebujesz łatwej gotówki, to mogę kupić od ciebie /1/ ");
        text = text.Replace("/1/", parkingCars.Count.ToString());
        text = text.Replace("/2/", DisplayedAmount.GetDisplayedAmount(price));
        return text;
    }

    /// <summary>
    /// Given to PanelManager.ShowPanel as its last argument. Hide removes the animation and picks
    /// the merchant's next appearance time.
    /// </summary>
    void OnClosePanel() {
        Singleton<Merchant>.Instance.Hide();
        isVisible = false;
    }

    void AcceptOffer() {
        // The player is paid the whole price once, before the cars are handed to CarSeller one by
        // one.
        Player.AddMoney(price);
        Singleton<EarningsAnimatorManager>.Instance.PlayCurrencyEarnAnimation(price, PositionsConverter.GetMousePosition(), CurrencyAnimType.Money, CanvasType.AboveUI);

        foreach (ParkingCar parkingCar in parkingCars) {
            // The flag is set before SellCar so the car already carries it when it is sold.
            parkingCar.soldToMerchant = true;
            Singleton<CarSeller>.Instance.SellCar(parkingCar);
        }
        // Parking is saved once, after every car in the offer has gone through SellCar.
        Singleton<Player>.Instance.SaveParking(Singleton<Parking>.Instance.data);
    }

}
