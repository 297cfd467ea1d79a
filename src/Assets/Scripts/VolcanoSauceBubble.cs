/*
 * Picking it plays a sound and places a VolcanoSauce effect tagged Danger, with a
 * VolcanoSauceExplosion that heats nearby bubbles; then it removes itself.
 */
using UnityEngine;

public class VolcanoSauceBubble : PowerUpBubble
{
    void Update()
    {

    }

    protected override void Selected()
    {
        AudioController.Play("sfx_volcano_sauce_bubble");
        GameObject eP = (GameObject)Instantiate(Resources.Load("VolcanoSauce"));
        eP.transform.position = transform.position;
        eP.tag = "Danger";
        eP.AddComponent<VolcanoSauceExplosion>();
        RemoveBubble();
    }
}
