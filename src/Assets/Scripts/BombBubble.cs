/*
 * When a bomb bubble is picked, it plays its sound and places a BombExplosion effect that is
 * destroyed after one second. It passes a copy of its neighbours to BubbleManager, which destroys
 * them from its position, and then removes itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class BombBubble : PowerUpBubble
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
        AudioController.Play("sfx_bomb_bubble");
        GameObject eP = (GameObject)Instantiate(Resources.Load("BombExplosion"));
        eP.transform.position = transform.position;
        Destroy(eP, 1);
        bubbleManager.DestroyBubbles(new List<Bubble>(neighbors), transform.position);
        RemoveBubble();
    }
}
