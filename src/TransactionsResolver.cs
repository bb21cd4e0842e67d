/*
 * Logs the product id when a store purchase completes or fails, the failure with its reason too.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class TransactionsResolver : MonoBehaviour {

    public void OnPurchaseComplete(Product product) {
        Debug.Log("Purchase complete " + product.definition.id);
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) {
        Debug.Log("Purchase failed " + product.definition.id + " reason: " + reason);
    }

}
