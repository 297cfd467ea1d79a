// Stands in for the Amazon In-App Purchasing plug-in: AmazonIAP, AmazonIAPManager, AmazonReceipt.
// There is no Amazon store here, so billing answers unpaid: a purchase ends, two frames after it was
// asked, in purchaseFailedEvent. Only a test's own call to AmazonIAPManager.SellNextPurchase makes
// the next purchase succeed.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AmazonIAP
{
    public static List<string> PurchaseRequests = new List<string>();

    public static void initiatePurchaseRequest(string sku)
    {
        PurchaseRequests.Add(sku);
        Engine.Report("The Amazon store is asked to sell " + sku);
        AmazonIAPManager.AnswerLater(sku);
    }
}

public class AmazonIAPManager : MonoBehaviour
{
    public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
    public static event Action<string> purchaseFailedEvent;

    // set by a test's own call only: the receipt type and token the next purchase is sold with
    private static string nextType;
    private static string nextToken;

    // for tests only: the store sells the next purchase asked, with this receipt type and token
    public static void SellNextPurchase(string type, string token)
    {
        nextType = type;
        nextToken = token;
    }

    // the store's answer to initiatePurchaseRequest, on a later frame as a store gives it
    internal static void AnswerLater(string sku)
    {
        AmazonReceipt sold = nextType == null ? null : new AmazonReceipt(sku, nextType, nextToken);
        nextType = null;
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
                Engine.Report("The Amazon store did not sell " + sku + ": no billing here");
                if (purchaseFailedEvent != null)
                    purchaseFailedEvent("FAILED");
            }
            else
            {
                Engine.Report("The Amazon store sold " + sku);
                if (purchaseSuccessfulEvent != null)
                    purchaseSuccessfulEvent(sold);
            }
        };
        Engine.Tweens += answer;
    }
}

public class AmazonReceipt
{
    public string sku { get; private set; }
    public string type { get; private set; }
    public string token { get; private set; }

    public AmazonReceipt(string sku, string type, string token)
    {
        this.sku = sku;
        this.type = type;
        this.token = token;
    }
}
