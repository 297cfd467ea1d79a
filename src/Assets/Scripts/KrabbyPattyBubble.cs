/*
 * Keeps two neighbor lists: unusedPattyNeighbors holds every bubble reported to it, while
 * neighbors, which GetLongestChain uses, only gets bubbles of type CharacterA or above that
 * already belong to a group larger than one. GetNeighbors returns the full list, so other bubbles'
 * chain walks pass through everything it touches. Update prunes the full list by distance about
 * once a second, and RemoveNeighbor and Matched clear entries from both lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class KrabbyPattyBubble : Bubble
{
    [SerializeField]
    private List<Bubble> unusedPattyNeighbors;

    private float currentTime;
    private float maxTime = 1f;

    protected override void Awake()
    {
        base.Awake();
        unusedPattyNeighbors = new List<Bubble>();
    }

    void Update()
    {
        // When currentTime passes maxTime the list is pruned and the timer reset; the allowed
        // distance is 1.5, or 2 for an enlarged neighbor.
        if (currentTime > maxTime)
        {
            for (int i = unusedPattyNeighbors.Count - 1; i >= 0; i--)
            {
                if (unusedPattyNeighbors[i] != null)
                {
                    if (!unusedPattyNeighbors[i].GetEnlarged())
                    {
                        if (Vector3.Distance(unusedPattyNeighbors[i].transform.position, transform.position) > 1.5f)
                            unusedPattyNeighbors.RemoveAt(i);
                    }

                    else
                    {
                        if (Vector3.Distance(unusedPattyNeighbors[i].transform.position, transform.position) > 2f)
                            unusedPattyNeighbors.RemoveAt(i);
                    }
                }

                else
                {
                    unusedPattyNeighbors.RemoveAt(i);
                }
            }
             
            currentTime = 0;
        }

        else
        {
            currentTime += Time.deltaTime;
        }
    }

    public override void AddNeighbor(GameObject g)
    {
        if (!unusedPattyNeighbors.Contains(g.GetComponent<Bubble>()))
        {
            unusedPattyNeighbors.Add(g.GetComponent<Bubble>());

            // Only character types can enter neighbors, and only if CheckForChains finds them
            // linked to more than one bubble; the test runs once, when the bubble is first
            // reported.
            if(g.GetComponent<Bubble>().GetBubbleType() >= (int)GameConstants.BubbleTypes.CharacterA)
            {
                if (CheckForChains(g.GetComponent<Bubble>()))
                {
                    neighbors.Add(g.GetComponent<Bubble>());
                }
            }
        }
    }

    /// <summary>
    /// Walks everything reachable from b regardless of type, excluding this bubble; for example, b
    /// linked to C and C linked to b and D collects C, b and D, a count of 3, so the result is
    /// true.
    /// </summary>
    public bool CheckForChains(Bubble b)
    {
        if (chainCheck == null)
        {
            chainCheck = new List<Bubble>();
        }
        chainCheck.Clear();

        GetBubbleNeighbors(b);

        if (chainCheck.Count > 1)
        {
            return true;
        }

        else
            return false;
    }

    public override List<Bubble> GetNeighbors()
    {
        return unusedPattyNeighbors;
    }

    private  void GetBubbleNeighbors(Bubble b)
    {
        foreach (Bubble neighbor in b.GetNeighbors())
        {
            
            if (!chainCheck.Contains(neighbor) && neighbor != this)
            {
                chainCheck.Add(neighbor);

                GetBubbleNeighbors(neighbor);
            }
        }
    }

    /// <summary>
    /// Removes from the full list, then the base removes from neighbors.
    /// </summary>
    public override void RemoveNeighbor(GameObject g)
    {
        unusedPattyNeighbors.Remove(g.GetComponent<Bubble>());
        base.RemoveNeighbor(g);
    }

    /// <summary>
    /// The base version detaches only from neighbors, so the full list is walked too.
    /// </summary>
    public override void Matched()
    {
        base.Matched();

        foreach (Bubble neighbor in unusedPattyNeighbors)
        {
            if (neighbor != null)
            {
                neighbor.RemoveNeighbor(gameObject);
            }
        }
    }
}
