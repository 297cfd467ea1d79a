// Stands in for the Upsight (PlayHaven) plug-in: Upsight, UpsightManager, UpsightReward,
// UpsightPurchase. No ad service is reached: content requests and app-opens are only recorded, and
// the reward and purchase events fire only when a test calls FireUnlockedReward / FireMakePurchase.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Upsight
{
    public static string AppToken;
    public static int AppOpenRequests;
    // the placement of every content request, in order
    public static List<string> ContentRequests = new List<string>();

    public static void init(string appToken, string appSecret)
    {
        AppToken = appToken;
    }

    public static void requestAppOpen()
    {
        AppOpenRequests++;
    }

    public static void registerForPushNotifications()
    {
        // no push service here
    }

    public static void sendContentRequest(string placementID, bool showsOverlayImmediately = true, bool shouldAnimate = true, Dictionary<string, object> dimensions = null)
    {
        ContentRequests.Add(placementID);
    }
}

public class UpsightManager : MonoBehaviour
{
    public static event Action<UpsightReward> unlockedRewardEvent;
    public static event Action<UpsightPurchase> makePurchaseEvent;

    // for tests only: the ad service grants a reward
    public static void FireUnlockedReward(string name, int quantity)
    {
        if (unlockedRewardEvent != null)
            unlockedRewardEvent(new UpsightReward(name, quantity));
    }

    // for tests only: the ad service reports a purchase made from its content
    public static void FireMakePurchase(string productIdentifier)
    {
        if (makePurchaseEvent != null)
            makePurchaseEvent(new UpsightPurchase(productIdentifier));
    }
}

public class UpsightReward
{
    public string name { get; private set; }
    public int quantity { get; private set; }

    public UpsightReward(string name, int quantity)
    {
        this.name = name;
        this.quantity = quantity;
    }
}

public class UpsightPurchase
{
    public string productIdentifier { get; private set; }

    public UpsightPurchase(string productIdentifier)
    {
        this.productIdentifier = productIdentifier;
    }
}
