/*
 * Hazard bubble that carries a stink effect under child 1 and, when selected, plays a sound,
 * passes -10 to GameplayUIManager.AddTime at its position, shows a one-second effect and removes
 * itself.
 */
using UnityEngine;

public class NastyPattyBubble : DangerBubble
{
    private GameplayUIManager gameplayUIManager;
    private int subtractedTime = -10;

    protected override void Start()
    {

        base.Start();
        gameplayUIManager = transform.parent.GetComponent<GameplayUIManager>();

        GameObject eP = (GameObject)Instantiate(Resources.Load("NastyPattyStink"));

        eP.transform.parent = transform.GetChild(1);
        eP.transform.position = transform.position + new Vector3(0,0,-0.1f);
    }

    void Update()
    {

    }

    protected override void Selected()
    {
        AudioController.Play("sfx_bad_clock");
        gameplayUIManager.AddTime(subtractedTime, transform.position);
        GameObject eP = (GameObject)Instantiate(Resources.Load("TimeShifter_Bad"));
        eP.transform.position = transform.position;
        Destroy(eP, 1);
        RemoveBubble();
    }
}
