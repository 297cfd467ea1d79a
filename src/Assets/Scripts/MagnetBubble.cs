/*
 * Power-up that, on selection, finds the most common type among all objects tagged Bubble,
 * magnetizes those bubbles and pulls them toward its fixed position while pushing the rest away,
 * with gravity switched off. After one second it unmagnetizes the pulled bubbles, sets gravity to
 * (0, 20), clears the magnet flags in GameplayConstants and SaveController, plays a poof effect
 * and removes itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class MagnetBubble : PowerUpBubble
{
    int type;
    bool selected;
    float timer;

    List<Bubble> pullBubbles;
    List<Bubble> pushBubbles;
    Vector3 activatePosition;

    private float activationTime = 1.0f;

    void Update()
    {
        if (selected)
        {
            // Held at the position where it was selected for the whole activation.
            transform.position = activatePosition;

            timer += Time.deltaTime;

            foreach (Bubble b in pullBubbles)
            {
                if (b != null)
                {
                    // Pull is 120 toward the magnet plus jitter of up to 20 per axis; Random.value
                    // lies from 0 to 1, so the jitter always points up and right.
                    b.rigidbody2D.AddForce((transform.position - b.transform.position).normalized * 120);
                    b.rigidbody2D.AddForce(new Vector2((Random.value), (Random.value))*20f);
                }
            }

            foreach (Bubble b2 in pushBubbles)
            {
                if (b2 != null)
                {
                    // Every other bubble is pushed away at 60, half the pull strength.
                    b2.rigidbody2D.AddForce((b2.transform.position - transform.position).normalized * 60);

                }
            }

            if (timer >= activationTime)
            {
                foreach (Bubble b in pullBubbles)
                {
                    if (b != null)
                    {
                        b.Unmagnitize();
                    }
                }

                selected = false;
                timer = 0.0f;
                Physics2D.gravity = new Vector3(0, 20, 0);

                GameplayConstants.Instance.SetMagnetActive(false,0.0f);

                GameObject eP = (GameObject)Instantiate(Resources.Load("MagnetPoof"));
                eP.transform.position = transform.position;
                Destroy(eP, 1);

                RemoveBubble();
                SaveController.Instance.SetMagnetized(false);
            }
        }
    }

    protected override void Selected()
    {
        // Ignored while already active, while GameplayConstants reports shaking, or while the
        // saved magnet flag is set.
        if (!selected && !GameplayConstants.Instance.GetShaking()
            && !SaveController.Instance.GetMagnetized())
        {
            SaveController.Instance.SetMagnetized(true);

            AudioController.Play("sfx_magnet_bubble");

            pullBubbles = new List<Bubble>();
            pushBubbles = new List<Bubble>();

            // Groups tagged bubbles by type; all start in pushBubbles and the winning type moves
            // to pullBubbles. The count test is strict, so counts 4, 6, 6 pick the first type
            // reaching 6.
            Dictionary<int, List<Bubble>> typeDictionary = new Dictionary<int, List<Bubble>>();

            foreach (GameObject gO in GameObject.FindGameObjectsWithTag("Bubble"))
            {
                Bubble b = gO.GetComponent<Bubble>();

                int t = b.GetBubbleType();

                if (!typeDictionary.ContainsKey(t))
                {
                    typeDictionary.Add(t, new List<Bubble>());
                }

                typeDictionary[t].Add(b);

                pushBubbles.Add(b);
            }

            int maxBubbles = 0;

            foreach (KeyValuePair<int, List<Bubble>> b in typeDictionary)
            {
                if (b.Value.Count > maxBubbles)
                {
                    maxBubbles = b.Value.Count;
                    type = b.Key;
                }
            }

            foreach (Bubble b in typeDictionary[type])
            {
                b.Magnitize();
                pullBubbles.Add(b);
                pushBubbles.Remove(b);
            }

            timer = 0;
            // Gravity stays zero for the activation; Update then sets it to (0, 20) rather than to
            // the value it had before.
            Physics2D.gravity = new Vector3(0, 0, 0);
            GameplayConstants.Instance.SetMagnetActive(true,activationTime);

            GameObject eP = (GameObject)Instantiate(Resources.Load("MagnetRings"));
            eP.transform.position = transform.position;
            Destroy(eP, 1);
            activatePosition = transform.position;

            selected = true;
        }
    }
}
