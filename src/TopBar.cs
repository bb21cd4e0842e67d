/*
 * Writes the player's money, crystals, fans and prestige city into the top bar texts. Start fills
 * them all once, and each Update method can also be called alone to refresh one field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TopBar : Singleton<TopBar> {
    public TextMeshProUGUI money;
    public TextMeshProUGUI crystals;
    public TextMeshProUGUI fans;
    public TextMeshProUGUI prestige;
    public Button newAreaIsAvailable;

    void Start() {
        UpdateTopBar();
    }

    public void UpdateMoney() {
        // The minus sign comes from the player's flag, not from the amount that is formatted.
        money.text = Sprites.moneySprite + " " + (Singleton<Player>.Instance.hasNegativeAmountOfMoney ? "-" : string.Empty) + DisplayedAmount.GetDisplayedAmount(Singleton<Player>.Instance.money);
    }

    public void UpdateCrystals() {
        crystals.text = Sprites.crystalsSprite + " " + DisplayedAmount.GetDisplayedAmount(Singleton<Player>.Instance.crystals);
    }
    
    public void UpdateFans() {
        fans.text = Sprites.fansSprite + " " + DisplayedAmount.GetDisplayedAmount(Singleton<Player>.Instance.fans);
    }

    public void UpdatePrestige() {
        // Prestige is shown as the city name that Prestige returns, not as a number.
        prestige.text = Singleton<Prestige>.Instance.GetCity();
    }

    public void UpdateTopBar() {
        UpdateMoney();
        UpdateCrystals();
        UpdateFans();
        UpdatePrestige();
    }

}
