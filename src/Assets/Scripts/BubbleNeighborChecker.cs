/*
 * Trigger on a bubble's child object that keeps its parent Bubble's neighbor list up to date.
 * After Init, each unmatched bubble entering or leaving the trigger is added to or removed from
 * the parent when it shares the parent's type, its type is below GameplayConstants.TOTAL_COUNT, or
 * the parent is special. Deinit stops all of this.
 */
using UnityEngine;

public class BubbleNeighborChecker : MonoBehaviour {

	[SerializeField]
	private int parentType;
    
	[SerializeField]
	private bool specialBubble;

	private bool initDone;
    private int totalCount;

	// Use this for initialization
	void Start () 
	{
        totalCount = GameplayConstants.TOTAL_COUNT;
	}

	// Update is called once per frame
	void Update () {
	}

    public void Init(int type)
    {
        parentType = type;

        // A type below CharacterA makes the parent special, so it accepts neighbors of any type.
        if(parentType < (int)GameConstants.BubbleTypes.CharacterA)
        {
            specialBubble = true;
        }

        initDone = true;
    }

	void OnTriggerEnter2D(Collider2D other)
    {
        if (initDone)
        {
           
            // The other collider must carry a Bubble component.
            Bubble temp = other.GetComponent<Bubble>();
            int tempType = temp.GetBubbleType();

            if (!temp.GetMatched())
            {
                if (parentType == tempType || tempType < totalCount || specialBubble)
                {
                    transform.parent.GetComponent<Bubble>().AddNeighbor(other.gameObject);
                }
            }
        }
    }

	void OnTriggerExit2D(Collider2D other)
	{
        if (initDone)
        {
            Bubble temp = other.GetComponent<Bubble>();
            int tempType = temp.GetBubbleType();

            if (!temp.GetMatched())
            {
                if (parentType == tempType || tempType < totalCount || specialBubble)
                {
                    transform.parent.GetComponent<Bubble>().RemoveNeighbor(other.gameObject);
                }
            }
        }

	}

    public void Deinit()
    {
        initDone = false;
    }
}
