/*
 * Picking a turbo blaster only passes its neighbours to BubbleManager.SelectedTurboBlaster; the
 * blast waits for PickedBubble. That call gathers every unmatched Bubble-tagged bubble of the
 * chosen bubble's type, plus this one whatever its own type or state. It then plays the sound and
 * hands the list and this position to ActivateTurboBlaster.
 */
using System.Collections.Generic;
using UnityEngine;

public class TurboBlasterBubble : PowerUpBubble
{
    private BubbleManager bubbleManager;

    protected override void Start()
    {
        base.Start();
        bubbleManager = GameObject.FindGameObjectWithTag("GameController").GetComponent<BubbleManager>();
    }

    void Update()
    {

    }

    protected override void Selected()
    {
        bubbleManager.SelectedTurboBlaster(neighbors);
    }

    public void PickedBubble(Bubble b)
    {
        List<Bubble> blastBubbles = new List<Bubble>();

        foreach (GameObject gO in GameObject.FindGameObjectsWithTag("Bubble"))
        {
            Bubble bubble = gO.GetComponent<Bubble>();

            if ((bubble.GetBubbleType() == b.GetBubbleType() && !bubble.GetMatched()) || bubble == this)
            {
                blastBubbles.Add(bubble);
            }
        }

        AudioController.Play("sfx_turbo_blaster_bubble");
        bubbleManager.ActivateTurboBlaster(blastBubbles, transform.position);
    }
}
