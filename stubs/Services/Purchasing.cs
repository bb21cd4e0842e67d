// Stands in for Unity IAP (UnityEngine.Purchasing: IAPButton, Product, ProductDefinition, PurchaseFailureReason, CodelessIAPStoreListener) and its store: purchases end unpaid unless a test makes them pay.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; private set; }
    }

    public class Product
    {
        public Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; private set; }
    }

    public static class CodelessIAPStoreListener
    {
        // The store stand-in is ready at once.
        public static bool initializationComplete = true;
    }

    /// <summary>
    /// A tap on the button buys its product from BillingStandIn, unless a Button beside it is not
    /// interactable.
    /// </summary>
    public class IAPButton : MonoBehaviour, IPointerClickHandler
    {
        [Serializable]
        public class OnPurchaseCompletedEvent : UnityEvent<Product>
        {
        }

        [Serializable]
        public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason>
        {
        }

        public string productId;

        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();

        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            var button = GetComponent<Button>();
            if (button != null && !button.interactable)
                return;

            BillingStandIn.Purchase(this);
        }
    }
}

/// <summary>
/// The store behind IAPButton. Every purchase fails (onPurchaseFailed, PaymentDeclined) unless a
/// test sets PayNextPurchases; the game never sets it. Simulation.Reset puts it back to unpaid.
/// The result comes on the next frame, as from a store dialog.
/// </summary>
public static class BillingStandIn
{
    public static bool PayNextPurchases;

    /// <summary>Product ids of every purchase asked for, paid or not.</summary>
    public static readonly List<string> Purchases = new List<string>();

    static BillingStandIn()
    {
        Simulation.WasReset += () =>
        {
            PayNextPurchases = false;
            Purchases.Clear();
        };
    }

    public static void Purchase(IAPButton button)
    {
        var product = new Product(new ProductDefinition(button.productId));
        bool paid = PayNextPurchases;
        Purchases.Add(button.productId);

        Simulation.Post(() =>
        {
            if (paid)
                button.onPurchaseComplete.Invoke(product);
            else
                button.onPurchaseFailed.Invoke(product, PurchaseFailureReason.PaymentDeclined);
        });
    }
}
