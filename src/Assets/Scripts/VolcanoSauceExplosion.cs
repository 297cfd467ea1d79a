/*
 * On each unpaused frame it calls HeatBubble(1) on every Bubble-tagged object within 1.5 units,
 * and it destroys itself after 2 seconds of unpaused time. SetPause stops both the heating and the
 * timer, and every Bubble-tagged object must carry a Bubble.
 */
using UnityEngine;

public class VolcanoSauceExplosion : MonoBehaviour
{
    private float radius = 1.5f;
    private float heatTime = 1.0f;
    private float activationTime = 2.0f;
    private float timer;
    private bool paused;

    void Update()
    {
        if (!paused)
        {
            timer += Time.deltaTime;

            foreach (GameObject gO in GameObject.FindGameObjectsWithTag("Bubble"))
            {
                if (Vector3.Distance(gO.transform.position, transform.position) <= radius)
                {
                    gO.GetComponent<Bubble>().HeatBubble(heatTime);
                }
            }

            if (timer >= activationTime)
            {
                Destroy(gameObject);
            }
        }
    }

    public void SetPause(bool p)
    {
        paused = p;
    }
}
