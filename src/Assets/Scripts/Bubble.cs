/*
 * Models one bubble on the play field and tracks which nearby bubbles count as its neighbors. A
 * child trigger, BubbleNeighborChecker, adds and removes neighbors through AddNeighbor and
 * RemoveNeighbor, while LateUpdate drops destroyed entries and ones that have drifted too far
 * away. GetLongestChain walks that neighbor graph to find the biggest connected group, and Matched
 * detaches the bubble from its neighbors and stops its checker. Other methods drive visuals with
 * DOTween: highlight and selection fades, a squash pulse on first contact with a bubble, blinking,
 * and a heat tween that ends by asking BubbleManager to destroy the bubble.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class Bubble : MonoBehaviour
{
    [SerializeField]
    protected int bubbleType;
    [SerializeField]
    protected List<Bubble> neighbors;
    [SerializeField]
    protected bool highlighted;

    protected SpriteRenderer spriteRenderer;

    /// <summary>
    /// Scratch list for GetLongestChain's flood fill; it is created on first use and cleared before
    /// each walk.
    /// </summary>
    protected List<Bubble> longestChainCheck;
    protected List<Bubble> chainCheck;
    /// <summary>
    /// Bubbles this one has already collided with, so each can start the squash pulse at most once
    /// until Reset.
    /// </summary>
    protected List<Transform> touchedBy;

    /// <summary>
    /// Set once the bubble is matched or has left play; highlighting, unselecting and the heat
    /// explosion skip their work when it is true, and neighbor checkers ignore such bubbles.
    /// </summary>
    protected bool matched;

    protected SpriteRenderer highlighter;

    /// <summary>
    /// Set by CheckForNullNeighbors; the next LateUpdate removes destroyed entries from neighbors
    /// and clears it again.
    /// </summary>
    private bool checkNulls;

    private bool enlarged;

    /// <summary>
    /// Length in seconds of each of the three pulse phases run in LateUpdate.
    /// </summary>
    private float maxLerpTime = 0.075f;
    /// <summary>
    /// Pulse phase flags run small, then big, then normal, one at a time, and a new pulse starts
    /// only when all three are false.
    /// </summary>
    private bool lerpSmall;
    private bool lerpBig;
    private bool lerpNormal;
    private float lerpTimer;

    Tweener blinkTween = null;
    Tweener highlighterBlinkTween = null;

    /// <summary>
    /// Heat tween from HeatBubble; SetPause toggles it and Reset kills it.
    /// </summary>
    Tweener volcanoTween = null;

    bool heating;
    bool magnitized;
    bool paused;

    GameObject neighborChecker;

    protected virtual void Awake()
    {
        // Children are found by index: child 0 is the neighbor checker and child 2 the
        // highlighter, so the prefab's child order has to match.
        highlighter = transform.GetChild(2).GetComponent<SpriteRenderer>();

        spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
        neighbors = new List<Bubble>();
        touchedBy = new List<Transform>();

        if(SaveController.Instance.GetRemoveAlpha())
            renderer.enabled = false;

        neighborChecker = transform.GetChild(0).gameObject;
    }
    /// <summary>
    /// Enlarged bubbles skip the pulse so it does not fight their scale tween. With t = lerpTimer /
    /// 0.075, each phase lerps the current scale toward its target and lands on it once t reaches
    /// 1; at 60 fps that is about five frames, so the pulse goes 0.9, 1.0, then settles at 0.95 in
    /// roughly 0.225 s.
    /// </summary>
    void LateUpdate()
    {
        if (!enlarged)
        {
            if (lerpSmall)
            {
                lerpTimer += Time.deltaTime;

                transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(0.9f, 0.9f, 0.9f), lerpTimer / maxLerpTime);

                if(lerpTimer / maxLerpTime >= 1.0f)
                {
                    lerpSmall = false;
                    lerpTimer = 0;
                    lerpBig = true;
                }
            }

            else if (lerpBig)
            {
                lerpTimer += Time.deltaTime;

                transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(1.0f, 1.0f, 1.0f), lerpTimer / maxLerpTime);

                if (lerpTimer / maxLerpTime >= 1.0f)
                {
                    lerpBig = false;
                    lerpTimer = 0;
                    lerpNormal = true;
                }
            }

            else if (lerpNormal)
            {
                lerpTimer += Time.deltaTime;

                transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(0.95f, 0.95f, 0.95f), lerpTimer / maxLerpTime);

                if (lerpTimer / maxLerpTime >= 1.0f)
                {
                   
                    lerpNormal = false;
                }
            }
        }

        // Pruning requested during a chain walk is done here, so the list is not changed while
        // GetLongestBubbleNeighbors is enumerating it.
        if (checkNulls)
        {
            for (int i = neighbors.Count - 1; i >= 0; i--)
            {
                if(neighbors[i] == null)
                {
                    neighbors.RemoveAt(i);
                }
            }

            checkNulls = false;
        }

        // Iterates backwards so RemoveAt skips nothing. The allowed center distance depends on
        // size: 1.5 when neither bubble is enlarged, 2.4 when both are, 2 when only one is; for
        // example, an enlarged bubble 2.1 away from a normal one is dropped.
        for (int i = neighbors.Count - 1; i >= 0; i--)
        {
            if (neighbors[i] != null)
            {
                if (!neighbors[i].enlarged && !enlarged)
                {
                    if (Vector3.Distance(neighbors[i].transform.position, transform.position) > 1.5f)
                        neighbors.RemoveAt(i);
                }

                else if (neighbors[i].enlarged && enlarged)
                {
                    // While in range and either side is enlarged, this bubble re-adds itself to
                    // the neighbor's list, keeping the link two-way.
                    if (Vector3.Distance(neighbors[i].transform.position, transform.position) > 2.4f)
                        neighbors.RemoveAt(i);
                    else
                        neighbors[i].AddNeighbor(gameObject);
                }


                else
                {
                    if (Vector3.Distance(neighbors[i].transform.position, transform.position) > 2f)
                        neighbors.RemoveAt(i);
                    else
                        neighbors[i].AddNeighbor(gameObject);
                }
            }

            else
            {
                neighbors.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Sets the type and optional sprite, then initializes the child checker with the same type,
    /// which is what lets it start reporting neighbors; after Reset or Matched it has to be called
    /// again for that.
    /// </summary>
    public void Init(int type, Sprite s = null)
    {
        bubbleType = type;

        if (spriteRenderer == null)
        {
            spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
        }
        if (s != null)
        {
            spriteRenderer.sprite = s;
        }

        transform.GetChild(0).GetComponent<BubbleNeighborChecker>().Init(bubbleType);
    }

    /// <summary>
    /// Fades the sprite to half alpha at normal scale and fades the highlighter in over 0.15 s.
    /// </summary>
    public void HighlightBubble()
    {
        if (!matched)
        {
            DOTween.To(() => spriteRenderer.color, x => spriteRenderer.color = x, new Color(1f, 1f, 1f, .5f), .15f);
            spriteRenderer.transform.localScale = new Vector3(1f, 1f, 1f);
            DOTween.To(() => highlighter.color, x => highlighter.color = x, new Color(.5f, 1f, .894f, 1f), .15f);
        }
    }

    /// <summary>
    /// Same fades as HighlightBubble, but the sprite grows to 1.1 and the matched flag is not
    /// checked; subclasses override this to run their effect.
    /// </summary>
    public virtual void SelectedBubble()
    {
        DOTween.To(() => spriteRenderer.color, x => spriteRenderer.color = x, new Color(1f, 1f, 1f, .5f), .15f);
        spriteRenderer.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        DOTween.To(() => highlighter.color, x => highlighter.color = x, new Color(.5f, 1f, .894f, 1f), .15f);
    }

    /// <summary>
    /// Restores full alpha and normal scale and fades the highlighter out; the renderer is fetched
    /// again if it has not been cached yet.
    /// </summary>
    public virtual void UnselectedBubble()
    {
        if (!matched)
        {
            if (spriteRenderer == null)
            {
                spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
            }
            DOTween.To(() => spriteRenderer.color, x => spriteRenderer.color = x, new Color(1f, 1f, 1f, 1f), .15f);
            spriteRenderer.transform.localScale = new Vector3(1f, 1f, 1f);
            DOTween.To(() => highlighter.color, x => highlighter.color = x, new Color(.5f, 1f, .894f, 0f), .15f);
        }
    }

    /// <summary>
    /// Duplicates are ignored, so repeated trigger and LateUpdate calls keep one entry per bubble.
    /// </summary>
    public virtual void AddNeighbor(GameObject g)
    {
        if (!neighbors.Contains(g.GetComponent<Bubble>()))
            neighbors.Add(g.GetComponent<Bubble>());
    }

    /// <summary>
    /// True when g is not yet a neighbor.
    /// </summary>
    public bool CheckNeighbor(GameObject g)
    {
        return !neighbors.Contains(g.GetComponent<Bubble>());
    }

    /// <summary>
    /// Flood-fills from each direct neighbor and returns a copy of the largest group found, or an
    /// empty list when no walk reaches more than one bubble. The walk starts from the neighbor's
    /// own neighbors and excludes this bubble, so the starting neighbor is counted only if it is
    /// reached back through another. On ties the earlier group stays, because the size test is
    /// strict.
    /// </summary>
    public List<Bubble> GetLongestChain()
    {
        List<Bubble> longestChain = new List<Bubble>();

        if (longestChainCheck == null)
        {
            longestChainCheck = new List<Bubble>();
        }

        foreach (Bubble b in neighbors)
        {
            longestChainCheck.Clear();

            GetLongestBubbleNeighbors(b);

            // A single bubble is not a chain; for example, same-type neighbors A and B linked to
            // each other give A's walk B then A, a count of 2, which is kept.
            if (longestChainCheck.Count > 1)
            {
                if (longestChain.Count < longestChainCheck.Count)
                {
                    longestChain.Clear();

                    foreach(Bubble b2 in longestChainCheck)
                    {
                        longestChain.Add(b2);
                    }
                }
            }
        }

        return longestChain;
    }

    /// <summary>
    /// Depth-first walk: a neighbor joins when it shares b's type or its type is below
    /// GameConstants.BubbleTypes.MagnetPower, and the list itself marks visited bubbles. A
    /// destroyed entry is not removed here, only flagged for b's next LateUpdate.
    /// </summary>
    private void GetLongestBubbleNeighbors(Bubble b)
    {
        foreach (Bubble neighbor in b.GetNeighbors())
        {
            if (neighbor != null)
            {
                if (!longestChainCheck.Contains(neighbor) && neighbor != this)
                {
                    if (b.GetBubbleType() == neighbor.GetBubbleType() || neighbor.GetBubbleType() < (int)GameConstants.BubbleTypes.MagnetPower)
                    {
                        longestChainCheck.Add(neighbor);
                        GetLongestBubbleNeighbors(neighbor);
                    }
                }
            }

            else
            {
                b.CheckForNullNeighbors();
            }
        }
    }

    public virtual void RemoveNeighbor(GameObject g)
    {
        neighbors.Remove(g.GetComponent<Bubble>());
    }

    public int GetBubbleType()
    {
        return bubbleType;
    }

    public bool GetHighlighted()
    {
        return highlighted;
    }

    public virtual List<Bubble> GetNeighbors()
    {
        return neighbors;
    }

    /// <summary>
    /// Runs once: marks the bubble matched, removes it from every neighbor's list and deinitializes
    /// the checker so trigger events stop changing its neighbors; its own neighbors list is left as
    /// is.
    /// </summary>
    public virtual void Matched()
    {
        if (!matched)
        {
            matched = true;

            if (gameObject != null)
            {
                foreach (Bubble neighbor in neighbors)
                {
                    if (neighbor != null)
                    {
                        neighbor.RemoveNeighbor(gameObject);
                    }
                }
            }

            transform.GetChild(0).GetComponent<BubbleNeighborChecker>().Deinit();
        }
    }

    public bool GetMatched()
    {
        return matched;
    }

    public void CheckForNullNeighbors()
    {
        checkNulls = true;
    }

    /// <summary>
    /// Tweens scale to 1.5 times its current value over 0.5 s and switches LateUpdate to the larger
    /// neighbor distances, with no pulse.
    /// </summary>
    public  void EnlargeBubble()
    {
        transform.DOScale(transform.localScale * 1.5f, 0.5f);
        enlarged = true;
    }

    /// <summary>
    /// Returns the bubble to its starting state: scale 0.95, flags and contacts cleared, color
    /// restored, all three tweens killed, neighbors emptied and the checker deinitialized.
    /// </summary>
    public void Reset()
    {
        transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);

        heating = false;
        matched = false;

        enlarged = false;
        touchedBy.Clear();

        spriteRenderer.color = new Color(1, 1, 1, 1);

        if (blinkTween != null)
        {
            blinkTween.Kill();
            blinkTween = null;
        }

        if (highlighterBlinkTween != null)
        {
            highlighterBlinkTween.Kill();
            highlighterBlinkTween = null;
        }

        if (volcanoTween != null)
        {
            volcanoTween.Kill();
            volcanoTween = null;
        }

        neighbors.Clear();
        transform.GetChild(0).GetComponent<BubbleNeighborChecker>().Deinit();
    }

    public bool GetEnlarged()
    {
        return enlarged;
    }

    /// <summary>
    /// Starts endless yoyo fades of the sprite and highlighter to 0.75 alpha, 0.5 s each way;
    /// StopBlink kills them and restores the unselected look.
    /// </summary>
    public void Blink()
    {
        if (spriteRenderer != null)
        {
            blinkTween = DOTween.To(() => spriteRenderer.color, x => spriteRenderer.color = x, new Color(1, 1, 1, 0.75f), 0.5f).SetLoops(-1, LoopType.Yoyo);
            highlighterBlinkTween = DOTween.To(() => highlighter.color, x => highlighter.color = x, new Color(1, 1, 1, 0.75f), 0.5f).SetLoops(-1, LoopType.Yoyo);
        }
    }

    public void StopBlink()
    {
        blinkTween.Kill();
        blinkTween = null;

        highlighterBlinkTween.Kill();
        highlighterBlinkTween = null;

        UnselectedBubble();
    }

    void OnCollisionEnter2D(Collision2D c)
    {
        if (c.transform.tag == "Bubble")
        {
            // A pulse starts only on the first contact with each bubble, only while the renderer
            // is shown, and not while one is already running.
            if (renderer.enabled && !touchedBy.Contains(c.transform))
            {
                touchedBy.Add(c.transform);

                if (!lerpSmall && !lerpBig && !lerpNormal)
                {
                    lerpTimer = 0.0f;
                    lerpSmall = true;
                }
            }

            // Switching the checker object off and on restarts its trigger, so overlapping bubbles
            // are reported to it again after the bump.
            neighborChecker.SetActive(false);
            neighborChecker.SetActive(true);

            // A magnetized bubble that touches the magnet gets its normal collider size back.
            if (magnitized)
            {
                if(c.transform.GetComponent<MagnetBubble>() != null)
                {
                    Unmagnitize();
                }
            }
        }
        else if (rigidbody2D.IsSleeping())
        {
            // Contact with anything not tagged Bubble wakes a sleeping body so it keeps responding
            // to physics.
            rigidbody2D.WakeUp();
        }
    }

    /// <summary>
    /// Fades the sprite to solid red over time seconds, then calls ExplodeVolcanoSauceBubble;
    /// further calls are ignored until Reset clears heating.
    /// </summary>
    public void HeatBubble(float time)
    {
        if (!heating)
        {
            heating = true;
            volcanoTween = DOTween.To(() => spriteRenderer.color,
                       x => spriteRenderer.color = x, new Color(1.0f, 0, 0, 1.0f),
                       time)
                   .OnComplete(ExplodeVolcanoSauceBubble);
        }
    }

    public bool GetHeat()
    {
        return heating;
    }

    /// <summary>
    /// Tween completion callback: a bubble matched in the meantime is left alone; otherwise the
    /// BubbleManager on the GameController object destroys it.
    /// </summary>
    void ExplodeVolcanoSauceBubble()
    {      
        if (!matched)
        {
            GameObject.FindGameObjectWithTag("GameController").GetComponent<BubbleManager>().VolcanoSauceDestroyBubble(this);
        }
    }

    /// <summary>
    /// Only sets matched; neighbors are not detached and the checker stays initialized.
    /// </summary>
    public void LeftGameplay()
    {
        matched = true;
    }

    /// <summary>
    /// Shrinks the circle collider radius to 0.25 until Unmagnitize sets it back to 0.5; the cast
    /// needs the collider to be a CircleCollider2D.
    /// </summary>
    public void Magnitize()
    {
        magnitized = true;
        ((CircleCollider2D)collider2D).radius = 0.25f;

        
    }

    public void Unmagnitize()
    {
        magnitized = false;
        ((CircleCollider2D)collider2D).radius = 0.5f;
    }

    public void ResetNeighborChecker()
    {
        neighborChecker.SetActive(false);
        neighborChecker.SetActive(true);
    }

    /// <summary>
    /// TogglePause flips the tween's state rather than setting it, so pause and resume calls must
    /// alternate.
    /// </summary>
    public void SetPause(bool b)
    {
        paused = b;

        if(volcanoTween != null)
            volcanoTween.TogglePause();
    }
}
