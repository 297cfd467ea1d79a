/*
 * Base for hazard bubbles: selection calls the overridable Selected hook instead of highlighting,
 * and RemoveBubble unregisters the bubble from its parent's BubbleManager, detaches it from its
 * neighbors and destroys it.
 */
using UnityEngine;

public class DangerBubble : Bubble {

    protected BubbleManager bubbleManager;

    protected virtual void Start()
    {
        bubbleManager = transform.parent.GetComponent<BubbleManager>();
    }

    void Update()
    {

    }

    public override void SelectedBubble()
    {
        Selected();
    }

    protected virtual void Selected()
    {

    }

    protected  void RemoveBubble()
    {
        bubbleManager.RemoveSpecialBubble(this);

        foreach (Bubble neighbor in neighbors)
        {
            neighbor.RemoveNeighbor(gameObject);
        }

        Destroy(gameObject);
    }
}
