/*
 * Keeps a Button's interactable state matched to whether the player can afford its price in money
 * or crystals. SetTypeAndPrice subscribes to change events for that currency, and
 * UpdateSetInteractable polls as an alternative. Each check also refreshes a QuickButtons parent
 * if there is one. Pressing a crystal button the player cannot afford opens the crystal shop.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using System.Collections;

[RequireComponent(typeof(Button))]
public class PayButton : MonoBehaviour, IPointerDownHandler
{
    [HideInInspector]
    public ulong price;

    PayButtonType type;

    Button button;
    public Button Button
    {
        get
        {
            // The Button component is fetched lazily and then cached.
            if (button == null) button = GetComponent<Button>();
            return button;
        }
    }

    public void SetTypeAndPrice(PayButtonType payButtonType, long priceOnButton)
    {
        type = payButtonType;
        // A negative price makes Convert.ToUInt64 throw an OverflowException.
        price = Convert.ToUInt64(priceOnButton);

        SetInteractable();

        string eventName = type == PayButtonType.Money ? "moneyAmountChanged" : "crystalsAmountChanged";
        // Re-checks affordability whenever the matching currency changes; a listener from an
        // earlier call is replaced, and released when the button is destroyed.
        EventManager.RemoveListener(eventName, SetInteractable);
        EventManager.AddListener(eventName, SetInteractable);
    }

    void OnDestroy()
    {
        // Both events are removed because the button type may have changed since it subscribed.
        EventManager.RemoveListener("moneyAmountChanged", SetInteractable);
        EventManager.RemoveListener("crystalsAmountChanged", SetInteractable);
    }

    public IEnumerator UpdateSetInteractable(PayButtonType payButtonType, float frequency)
    {
        type = payButtonType;
        // Unity's overloaded null check ends the loop once the component is destroyed. This
        // overload sets the type but not the price.
        while (this != null)
        {
            SetInteractable();
            yield return new WaitForSeconds(frequency);
        }
    }

    public void SetInteractable()
    {
        Button.interactable = type == PayButtonType.Money ? 
            Player.HasEnoughMoney(price) : Player.HasEnoughCrystals(Convert.ToInt64(price));

        var quickButtons = transform.parent.GetComponent<QuickButtons>();
        if(quickButtons != null)
        {
            quickButtons.UpdateButtons(false);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The pointer handler runs even when the Button is not interactable, which is how an
        // unaffordable crystal button can open the shop.
        if (type == PayButtonType.Crystals && !Button.interactable)
        {
            BuyingCrystalsPanel.Instance.Show();
        }
    }
}
