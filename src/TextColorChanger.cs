/*
 * Cycles a SpriteText through red, yellow, green, cyan, blue, magenta and back to red, changing
 * one channel per leg. The current colour itself marks the running leg, because each branch
 * matches exact 0 and 1 channel values.
 */
using UnityEngine;

public class TextColorChanger : MonoBehaviour {
	private SpriteText text;
	private float timer;
	/// <summary>
	/// Seconds per leg; at 0.25 a full six-leg cycle takes about 1.5 seconds.
	/// </summary>
	[SerializeField]
	private float maxColorChangeTime = 0.25f;

	// Use this for initialization
	void Start () {
		text = GetComponent<SpriteText>();
		text.Color = new Color(1f,0,0);
	}
	
	// Update is called once per frame
	void Update () {
		timer += Time.deltaTime;
		if(text.Color.r == 1f && text.Color.g < 1f && text.Color.b == 0)
		{
			// Lerp clamps its fraction, so a finished leg lands exactly on 1 or 0 and the next
			// branch matches. For example, 0.125 s into the first leg sets green to 0.5.
			text.Color = new Color(1f, Mathf.Lerp(0,1f,timer/maxColorChangeTime), 0, text.Color.a);
			if(timer >= maxColorChangeTime)
			{
				timer = 0f;
			}
		}
		else if(text.Color.r > 0 && text.Color.g == 1f)
		{
			text.Color = new Color(Mathf.Lerp(1f,0,timer/maxColorChangeTime), 1f, 0, text.Color.a);
			if(timer >= maxColorChangeTime)
			{
				timer = 0f;
			}
		}
		else if(text.Color.g == 1f && text.Color.b < 1f)
		{
			text.Color = new Color(0, 1f, Mathf.Lerp(0,1f,timer/maxColorChangeTime), text.Color.a);
			if(timer >= maxColorChangeTime)
			{
				timer = 0f;
			}
		}
		else if(text.Color.g > 0 && text.Color.b == 1f)
		{
			text.Color = new Color(0, Mathf.Lerp(1f,0,timer/maxColorChangeTime), 1f, text.Color.a);
			if(timer >= maxColorChangeTime)
			{
				timer = 0f;
			}
		}
		else if(text.Color.b == 1f && text.Color.r < 1f)
		{
			text.Color = new Color(Mathf.Lerp(0,1f,timer/maxColorChangeTime), 0, 1f, text.Color.a);
			if(timer >= maxColorChangeTime)
			{
				timer = 0f;
			}
		}
		else if(text.Color.b > 0 && text.Color.r == 1f)
		{
			text.Color = new Color(1f, 0, Mathf.Lerp(1f,0f,timer/maxColorChangeTime), text.Color.a);
			if(timer >= maxColorChangeTime)
			{
				timer = 0f;
			}
		}
		
	}
}
