/*
 * Hazard bubble that attaches a lightning effect under child 1 and replays an electrify sound once
 * per second until selected. On selection it marks itself matched, turns gameplay input off and
 * shows a full-screen effect for five seconds, then turns input back on and removes itself.
 */
using UnityEngine;
using System.Collections;

public class JellyfishBubble : DangerBubble {

    InputManager inputManager;

    float timer = 0.0f;

    float effectTime = 5f;

    bool selected;

    float particleDuration = 1f;

    protected override void Start()
    {
        base.Start();
        inputManager = transform.parent.GetComponent<InputManager>();

        GameObject eP = (GameObject)Instantiate(Resources.Load("Jellyfish_Lightning"));

        eP.transform.parent = transform.GetChild(1);
        eP.transform.position = transform.position + new Vector3(0, 0, -0.1f);
    }

    void Update()
    {
        if (!selected)
        {
            timer += Time.deltaTime;
            if (timer >= particleDuration)
            {
                timer = 0;

                if (!AudioController.Play("sfx_jellyfish_electrify"))
                {
                    AudioController.Play("sfx_jellyfish_electrify");
                }
            }
        }
    }

    protected override void Selected()
    {
        selected = true;
        AudioController.Play("sfx_jellyfish_activation");
        Matched();
        inputManager.SetActiveGamePlayControls(false);

        GameObject eP = (GameObject)Instantiate(Resources.Load("Jellyfish_FullScreen"));
        Destroy(eP, effectTime);
        StartCoroutine(WaitForReactivation());
    }

    /// <summary>
    /// Input comes back first, then RemoveBubble runs; the wait matches the effect's destroy delay.
    /// </summary>
    IEnumerator WaitForReactivation()
    {
        yield return new WaitForSeconds(effectTime);
        inputManager.SetActiveGamePlayControls(true);
        RemoveBubble();
    }
}
