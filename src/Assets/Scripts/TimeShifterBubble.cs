/*
 * When a time shifter bubble is picked, it plays a clock sound and asks GameplayUIManager to add
 * addedTime (10) from its position. It places a TimeShifter_Good effect that is gone after a
 * second, then removes itself.
 */
using UnityEngine;

public class TimeShifterBubble : PowerUpBubble
{
    private GameplayUIManager gameplayUIManager;
    private int addedTime = 10;

    protected override void Start()
    {
        base.Start();
        gameplayUIManager = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameplayUIManager>();
    }

    void Update()
    {

    }

    protected override void Selected()
    {
        AudioController.Play("sfx_good_clock");
        gameplayUIManager.AddTime(addedTime, transform.position);
        GameObject eP = (GameObject)Instantiate(Resources.Load("TimeShifter_Good"));
        eP.transform.position = transform.position;
        Destroy(eP, 1);
        RemoveBubble();
    }
}
