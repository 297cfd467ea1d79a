/*
 * Base for power-up bubbles: SelectedBubble runs the subclass's Selected hook, then sends a
 * powerUpUsed analytics event. RemoveBubble marks the bubble matched, unregisters it from
 * BubbleManager, detaches it from its neighbors and destroys it.
 */
using UnityEngine;

public class PowerUpBubble : Bubble
{
    private BubbleManager bubbleManager;

    private bool isSandyBubble;

    protected virtual void Start()
    {
        bubbleManager = GameObject.FindGameObjectWithTag("GameController").GetComponent<BubbleManager>();
    }

    void Update()
    {
        
    }

    public override void SelectedBubble()
    {
        Selected();

        // The event carries the mission number, the concrete class name, the level and the patty
        // count; the mission number is games played plus one, so 0 games played reports "1".
        DeltaDNA.EventBuilder builder = new DeltaDNA.EventBuilder()
            .AddParam("missionName", (SaveController.Instance.GetGamesPlayed() + 1).ToString())
            .AddParam("powerUpName", GetType().ToString())
            .AddParam("userLevel", SaveController.Instance.GetLevel())
            .AddParam("userXP", SaveController.Instance.GetCurrentPatties());

        
        DeltaDNA.SDK.Instance.TriggerEvent("powerUpUsed", builder);
    }

    protected virtual void Selected()
    {
       
    }

    protected void RemoveBubble()
    {
        matched = true;
        bubbleManager.RemoveSpecialBubble(this);

        foreach (Bubble neighbor in neighbors)
        {
            neighbor.RemoveNeighbor(gameObject);
        }

        Destroy(gameObject);
    }

    public void SetSandyBubble()
    {
        isSandyBubble = true;
    }

    public bool GetSandyBubble()
    {
        return isSandyBubble;
    }
}
