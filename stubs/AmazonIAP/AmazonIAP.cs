// Stands in for the Amazon In-App Purchasing plug-in: AmazonIAP, AmazonIAPManager, AmazonReceipt.
// There is no Amazon store here, so billing answers unpaid: a purchase ends, two frames after it was
// asked, in purchaseFailedEvent.
using System;
using UnityEngine;

public class AmazonIAP
{
    public static void initiatePurchaseRequest(string sku)
    {
        Engine.Report("The Amazon store is asked to sell " + sku);
        AmazonIAPManager.AnswerLater(sku);
    }
}

public class AmazonIAPManager : MonoBehaviour
{
    public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
    public static event Action<string> purchaseFailedEvent;

    // the store's answer to initiatePurchaseRequest, on a later frame as a store gives it
    internal static void AnswerLater(string sku)
    {
        int frames = 0;
        Action answer = null;
        answer = delegate
        {
            frames++;
            if (frames < 2)
                return;
            Engine.Tweens -= answer;
            Engine.Report("The Amazon store did not sell " + sku + ": no billing here");
            if (purchaseFailedEvent != null)
                purchaseFailedEvent("FAILED");
        };
        Engine.Tweens += answer;
    }
}

public class AmazonReceipt
{
    public string sku { get; }
    public string type { get; }
    public string token { get; }
}
