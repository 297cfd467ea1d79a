using UnityEngine;

/// <summary>
/// Re-applies the starting rotation every frame so the character art stays upright while the bubble
/// rolls.
/// </summary>
public class BubbleCharacter : MonoBehaviour {

    Quaternion rotation;

	// Use this for initialization
	void Start () {
       rotation = transform.rotation;
	}
	
	// Update is called once per frame
	void Update () {

        transform.rotation = rotation;
	}
}
