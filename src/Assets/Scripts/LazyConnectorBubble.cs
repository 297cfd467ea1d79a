/*
 * Power-up that, when selected, saves its type, takes the type returned by
 * BubbleManager.ActivateLazyConnector and shows a one-second effect; UnselectedBubble puts the
 * saved type back.
 */
using UnityEngine;

public class LazyConnectorBubble : PowerUpBubble
{
    private BubbleManager bubbleManager;
    private int startBubbleType;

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
        startBubbleType = bubbleType;
        bubbleType = bubbleManager.ActivateLazyConnector();
        GameObject eP = (GameObject)Instantiate(Resources.Load("LazyMatcher"));
        eP.transform.position = transform.position;
        Destroy(eP, 1);
    }

    public override void UnselectedBubble()
    {
        base.UnselectedBubble();
        bubbleType = startBubbleType;
    }
}
