// Stands in for the Prime31 Google In-App Billing plug-in: GoogleIAB, GoogleIABManager,
// GooglePurchase, and the project's GoogleIABEventListener with its AvailableItems (GoogleSkuInfo).
// There is no Google Play here, so billing answers unpaid: the inventory stays empty and a purchase
// ends, two frames after it was asked, in purchaseFailedEvent. Only a test's own call to
// GoogleIABManager.SellNextPurchase makes the next purchase succeed.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIAB
{
    public static string PublicKey;
    public static List<string[]> InventoryQueries = new List<string[]>();
    public static List<string> Purchases = new List<string>();
    public static List<string> Consumed = new List<string>();

    public static void init(string publicKey)
    {
        PublicKey = publicKey;
    }

    public static void queryInventory(string[] skus)
    {
        InventoryQueries.Add(skus);
    }

    public static void purchaseProduct(string sku)
    {
        Purchases.Add(sku);
        Engine.Report("Google Play is asked to sell " + sku);
        GoogleIABManager.AnswerLater(sku);
    }

    public static void consumeProduct(string sku)
    {
        Consumed.Add(sku);
    }
}

public class GoogleIABManager : MonoBehaviour
{
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;

    // set by a test's own call only: the order the next purchase is sold under
    private static string nextOrderId;
    private static string nextPurchaseToken;

    // for tests only: the store sells the next purchase asked, under this order and token
    public static void SellNextPurchase(string orderId, string purchaseToken)
    {
        nextOrderId = orderId;
        nextPurchaseToken = purchaseToken;
    }

    // the store's answer to purchaseProduct, on a later frame as a store gives it
    internal static void AnswerLater(string sku)
    {
        GooglePurchase sold = nextOrderId == null ? null : new GooglePurchase(nextOrderId, sku, nextPurchaseToken);
        nextOrderId = null;
        int frames = 0;
        Action answer = null;
        answer = delegate
        {
            frames++;
            if (frames < 2)
                return;
            Engine.Tweens -= answer;
            if (sold == null)
            {
                Engine.Report("Google Play did not sell " + sku + ": no billing here");
                if (purchaseFailedEvent != null)
                    purchaseFailedEvent("Billing is not available", 3); // 3: BILLING_UNAVAILABLE
            }
            else
            {
                // as Prime31 reports a sale: the purchase data awaiting verification, then the purchase
                Engine.Report("Google Play sold " + sku + ", order " + sold.orderId);
                if (purchaseCompleteAwaitingVerificationEvent != null)
                    purchaseCompleteAwaitingVerificationEvent("{\"orderId\":\"" + sold.orderId + "\",\"productId\":\"" + sku + "\",\"purchaseToken\":\"" + sold.purchaseToken + "\"}", string.Empty);
                if (purchaseSucceededEvent != null)
                    purchaseSucceededEvent(sold);
            }
        };
        Engine.Tweens += answer;
    }
}

public class GooglePurchase
{
    public string orderId { get; private set; }
    public string productId { get; private set; }
    public string purchaseToken { get; private set; }

    public GooglePurchase(string orderId, string productId, string purchaseToken)
    {
        this.orderId = orderId;
        this.productId = productId;
        this.purchaseToken = purchaseToken;
    }
}

public class GoogleSkuInfo
{
    public string price { get; private set; }

    public GoogleSkuInfo(string price)
    {
        this.price = price;
    }
}

public class GoogleIABEventListener : MonoBehaviour
{
    // the inventory queryInventory would fill; nothing is for sale here, so it stays empty
    public static List<GoogleSkuInfo> AvailableItems = new List<GoogleSkuInfo>();
}
