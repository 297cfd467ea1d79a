/*
 * Runs the bubble board: it fills the board with character bubbles at recorded start positions,
 * lets the player drag a chain across matching neighbours, pops chains of three or more, and
 * spawns one replacement per removed bubble from a random spawner. Input drives a fixed order of
 * calls: SelectedBubble on touch, UpdateSelection for each bubble the pointer crosses, and
 * UnselectedBubble on release. These calls share selectedBubbles, highlightedBubbles,
 * currentlySelected and the selection lines and dots. The spawn flags are raised when a special
 * bubble is created and are lowered again on every removal path: PopBubbles, DoPlanktonPower,
 * StartDestroyBubbles, VolcanoSauceDestroyBubble and RemoveSpecialBubble. Separately, an idle
 * timer blinks the longest chain as a hint, player powers rework the board, and shaking pushes
 * every bubble.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public class BubbleManager : MonoBehaviour
{
	[SerializeField]
	private GameObject SelectionLine;
	[SerializeField]
	private GameObject SelectionDot;
	[SerializeField]
	private GameObject BubbleSelectionPulse;
	[SerializeField]
	private Transform[] BubbleSpawners;
	[SerializeField]
	private GameObject Bubble;
	[SerializeField]
	private GameObject MultiplierBubbleX2;
	[SerializeField]
	private GameObject MultiplierBubbleX4;
	[SerializeField]
	private GameObject MultiplierBubbleX6;
	[SerializeField]
	private Sprite[] PowerupBubbleSprites;
	[SerializeField]
	private Sprite KrabbyPattyBubbleSprite;
	[SerializeField]
	private Sprite[] DangerBubbleSprites;
	[SerializeField]
	private Sprite[] CharacterBubbleSprites;
	[SerializeField]
	private GameObject BubblePopParticle;
	[SerializeField]
	private GameObject BubblePopMultiplierX2Particle;
	[SerializeField]
	private GameObject BubblePopMultiplierX4Particle;
	[SerializeField]
	private GameObject BubblePopMultiplierX6Particle;
	[SerializeField]
	private GameObject BubblePopKrabbyPattyParticle;
	[SerializeField]
	private GameObject PowerPlayerActivationParticle;
	[SerializeField]
	private ParticleSystem SquidwardActivationParticle;

	[SerializeField]
	private Texture NormalLineRenderMat;
	[SerializeField]
	private Texture KrabbyPattyLineRenderTex;
	[SerializeField]
	private Sprite KrabbyPattySelectionDot;
	[SerializeField]
	private Sprite NormalSelectionDot;
	[SerializeField]
	private GameObject PatrickGrowParticle;
	[SerializeField]
	private GameObject PatrickRunParticle;
	[SerializeField]
	private GameObject SandyActivateParticle;
	[SerializeField]
	private GameObject ShakeIcon;
	[SerializeField]
	private Sprite ShakeSpritePhone;
	[SerializeField]
	private Sprite ShakeSpriteTablet;
	[SerializeField]
	private ParticleSystem ShakeBubbles;

	/// <summary>
	/// Added to the power-up probability band in SpawnBubble. Init sets it to powerupBoost only
	/// when the HighVolumeBubbles boost is owned; otherwise it stays 0.
	/// </summary>
	private float extraPowerupPercentage = 0f;

	/// <summary>
	/// SpawnBubble draws one Random.value and tests these as consecutive bands: [0, 0.05) Krabby
	/// Patty, [0.05, 0.15) treasure, [0.15, 0.25) power-up (widening to 0.35 with the boost), and
	/// everything above is a character. When a band's flag blocks it, the draw falls through to a
	/// character bubble.
	/// </summary>
	private float treasurePercentage = 0.1f;
	private float powerupPercentage = 0.1f;
	private float krabbyPattyPercentage = 0.05f;
	private float powerupBoost = 0.1f;

	/// <summary>
	/// Added to dot and line positions so they sit 0.5 toward negative z from the bubble they mark.
	/// </summary>
	private Vector3 bubbleOffset = new Vector3(0f, 0f, -0.5f);

	private int maxDangerBubbles = 6;

	/// <summary>
	/// Every live bubble on the board. Each spawn appends to it, and each pop or destroy path
	/// removes from it.
	/// </summary>
	[SerializeField]
	private List<Bubble> bubbles;
	/// <summary>
	/// The current chain in drag order. Each member's transform is renamed to its index as a
	/// string, so the first member is named "0".
	/// </summary>
	[SerializeField]
	private List<Bubble> selectedBubbles;

	/// <summary>
	/// Candidates the chain may extend to, filled by GetBubbleNeighbors. BlinkLongestChain and
	/// DoPlanktonPower also use it as scratch space and clear it afterwards.
	/// </summary>
	private List<Bubble> highlightedBubbles;
	/// <summary>
	/// One line per link between consecutive chain members, plus one dot per member. This keeps
	/// lines one fewer than dots, and VolcanoSauceDestroyBubble depends on that index alignment.
	/// </summary>
	private List<LineRenderer> selectionLines;
	private List<GameObject> selectionDots;
	private Bubble currentlySelected;

	private InputManager inputManager;
	private GameplayUIManager gameplayUIManager;

	/// <summary>
	/// Limits special spawns: at most one treasure and one Krabby Patty at a time. Non-Sandy
	/// power-ups are counted up to powerupBubbleLimit, which is 1, or 2 with the boost.
	/// </summary>
	private bool isTreasureBubble = false;
	[SerializeField]
	private int isPowerupBubble = 0;
	private int powerupBubbleLimit = 1;
	private bool isKrabbyPatty = false;

	/// <summary>
	/// The type the chain must match. In GetBubbleNeighbors, types below MagnetPower act as
	/// wildcards.
	/// </summary>
	private int currentType;
	
	private int currentDangerBubbles;
	/// <summary>
	/// Measured in milliseconds. UpdateSelection adds frame time times 1000 to timeWaited until
	/// this is exceeded.
	/// </summary>
	private float undoWaitTime = 250f;
	
	private bool gameOver = false;
	
	private bool selectedKrabbyPatty = false;

	/// <summary>
	/// Filled once in Start. WaitForStart puts each rebuilt bubble back on the slot with the same
	/// index.
	/// </summary>
	private Vector3[] bubbleStarts;

	/// <summary>
	/// WaitForStart polls this, because Init can start that coroutine before Start has recorded the
	/// start positions.
	/// </summary>
	private bool hasStarted = false;
	private bool lazyConnector = false;
	private string currentLevel;
	/// <summary>
	/// The largest connected group found by BlinkLongestChain. It is kept so the hint blink can be
	/// stopped later.
	/// </summary>
	private List<Bubble> longestChain;

	/// <summary>
	/// The hint fires after maxBlinkTime (4) seconds without a selection. isBlinking stops the
	/// timer from firing again until a selection, a release or a pause resets it.
	/// </summary>
	private float timeWaited = 0f;
    private float blinkTimer = 0f;
    private float maxBlinkTime = 4f;
    private bool isBlinking = false;

	/// <summary>
	/// Shakes this object's transform by up to ±0.1 on x and y every frame for 0.5 seconds, then
	/// snaps it back to cameraStartPosition.
	/// </summary>
	private bool cameraShake = false;
	private float cameraShakeTimer = 0f;
	private float maxCameraShakeTime = 0.5f;
	private float maxCameraShakeDistance = 0.1f;
	private Vector3 cameraStartPosition = Vector3.zero;

	// Use this for initialization
	void Start()
	{
		bubbles = new List<Bubble>();
		selectedBubbles = new List<Bubble>();
		highlightedBubbles = new List<Bubble>();
		longestChain = new List<Bubble>();
		selectionLines = new List<LineRenderer>();
		selectionDots = new List<GameObject>();
		
		inputManager = GetComponent<InputManager>();
		gameplayUIManager = GetComponent<GameplayUIManager>();

		// Records the scene position of each object tagged Bubble into a 39-slot array.
		bubbleStarts = new Vector3[39];
		int counter = 0;
		foreach (GameObject i in GameObject.FindGameObjectsWithTag("Bubble"))
		{
			bubbleStarts[counter] = i.transform.position;
			counter++;
		}
		
		// Releases WaitForStart, which waits on this flag before rebuilding the board.
		hasStarted = true;
	}
	
	/// <summary>
	/// Prepares a new game. The HighVolumeBubbles boost is consumed here by clearing it through
	/// SetPowerup, so it applies to a single game. For example, with the boost the power-up band
	/// grows from 0.1 to 0.2 and two power-ups may exist at once.
	/// </summary>
	public void Init()
	{
		SquidwardActivationParticle.Stop();
		extraPowerupPercentage = 0f;
		powerupBubbleLimit = 1;

		if(ScreenManager.Instance.GetPowerup((int)GameConstants.Playerboosts.HighVolumeBubbles))
		{
			extraPowerupPercentage = powerupBoost;
			powerupBubbleLimit = 2;
			ScreenManager.Instance.SetPowerup((int)GameConstants.Playerboosts.HighVolumeBubbles, false);
		}

		StartCoroutine(WaitForStart());
	}

	private IEnumerator WaitForStart()
	{
		// Polls until Start has run so that bubbleStarts is filled before it is read.
		while(!hasStarted)
		{
			yield return new WaitForSeconds(0.001f);
		}

        blinkTimer = 0f;

		// Finds the current environment by level name, randomizes its bubbles, and copies its
		// character, power-up and danger sprites over the serialized arrays. Only as many entries
		// as the environment supplies are overwritten.
		currentLevel = ScreenManager.Instance.GetEnvironment();
		List<SaveController.Environments> environments = SaveController.Instance.GetEnvironments();
		for(int i = 0; i < environments.Count; i++)
		{
			if(environments[i].levelName == currentLevel)
			{
				SaveController.Instance.RandomizeEnvironmentBubbles(i);

				for(int j = 0; j < environments[i].characterSprites.Length; j++)
				{
					CharacterBubbleSprites[j] = environments[i].characterSprites[j];
				}
				
				for(int j = 0; j < environments[i].powerupSprites.Length; j++)
				{
					PowerupBubbleSprites[j] = environments[i].powerupSprites[j];
				}
				
				for(int j = 0; j < environments[i].dangerSprites.Length; j++)
				{
					DangerBubbleSprites[j] = environments[i].dangerSprites[j];
				}
				
				break;
			}
		}
		// The last character slot always holds the chosen player's sprite, loaded from Resources
		// as "<player>_Bubble". The SpongeBob power turns bubbles into this last type.
		CharacterBubbleSprites[CharacterBubbleSprites.Length - 1] = Resources.Load<Sprite>(ScreenManager.Instance.GetPlayer() + "_Bubble");

		// Resets every spawn flag and the game-over state, because a previous game may have ended
		// with specials on the board.
		isTreasureBubble = false;
		isPowerupBubble = 0;
		isKrabbyPatty = false;
		currentDangerBubbles = 0;
		gameOver = false;
		selectedKrabbyPatty = false;
		
		bubbles.Clear();
		highlightedBubbles.Clear();
		selectedBubbles.Clear();
		longestChain.Clear();
		
		// Rebuilds all 39 slots. A tagged object named "Bubble" or "Bubble(Clone)" is reused: it
		// gets a CharacterBubble, its collider is re-enabled and a Rigidbody2D is added. Any other
		// tagged object is destroyed and replaced by a fresh prefab instance. Slots beyond the
		// objects found get a new instance.
		GameObject[] bubs = GameObject.FindGameObjectsWithTag("Bubble");
		for(int i = 0; i < bubbleStarts.Length; i++)
		{
			if(i < bubs.Length)
			{
				if(bubs[i].name == "Bubble" || bubs[i].name == "Bubble(Clone)")
				{
					// Picks a random sprite index; the bubble's type is CharacterA plus that
					// index. For example, index 2 gives type CharacterA + 2 with sprite 2.
					int rand = Random.Range(0, CharacterBubbleSprites.Length);
					bubs[i].AddComponent<CharacterBubble>();
					bubs[i].GetComponent<Bubble>().Reset();
					bubs[i].GetComponent<Bubble>().Init((int)GameConstants.BubbleTypes.CharacterA + rand, CharacterBubbleSprites[rand]);
					bubbles.Add(bubs[i].GetComponent<Bubble>());
					bubs[i].transform.position = bubbleStarts[i];
					bubs[i].collider2D.enabled = true;
					bubs[i].AddComponent<Rigidbody2D>();
				}
				else
				{
					Destroy(bubs[i]);
					GameObject tmp = (GameObject)Instantiate(Bubble);
					int rand = Random.Range(0, CharacterBubbleSprites.Length);
					tmp.AddComponent<CharacterBubble>();
					tmp.GetComponent<Bubble>().Init((int)GameConstants.BubbleTypes.CharacterA + rand, CharacterBubbleSprites[rand]);
					bubbles.Add(tmp.GetComponent<Bubble>());
					tmp.transform.position = bubbleStarts[i];
				}
			}
			else
			{
				GameObject tmp = (GameObject)Instantiate(Bubble);
				int rand = Random.Range(0, CharacterBubbleSprites.Length);
				tmp.AddComponent<CharacterBubble>();
				tmp.GetComponent<Bubble>().Init((int)GameConstants.BubbleTypes.CharacterA + rand, CharacterBubbleSprites[rand]);
				bubbles.Add(tmp.GetComponent<Bubble>());
				tmp.transform.position = bubbleStarts[i];
			}
		}
		
		// After three seconds the hint timer restarts, so the idle countdown begins once the board
		// has settled.
		yield return new WaitForSeconds(3f);
        blinkTimer = 0f;
		isBlinking = false;
	}

	private void Update()
	{
		// The shake offsets from cameraStartPosition rather than accumulating, so the final snap
		// back restores the exact start.
		if(cameraShake)
		{
			cameraShakeTimer += Time.deltaTime;
			transform.position = cameraStartPosition + new Vector3(Random.Range(-maxCameraShakeDistance, maxCameraShakeDistance), Random.Range(-maxCameraShakeDistance, maxCameraShakeDistance), 0f);
			if(cameraShakeTimer >= maxCameraShakeTime)
			{
				cameraShakeTimer = 0f;
				cameraShake = false;
				transform.position = cameraStartPosition;
			}
		}

		// Counts idle time only while no hint is showing, the game is running and it is not
		// paused. Reaching 4 seconds triggers one BlinkLongestChain.
		if(!isBlinking && !gameOver && !SaveController.Instance.getGamePaused())
		{
			blinkTimer += Time.deltaTime;
			if(blinkTimer >= maxBlinkTime)
			{
				isBlinking = true;
				BlinkLongestChain();
			}
		}
		
		// A pause stops the blink and clears the hint, but blinkTimer is left at 4 or more. After
		// unpausing, the next counted frame therefore blinks again at once.
		if(SaveController.Instance.getGamePaused())
		{
			for(int i = 0; i < longestChain.Count; i++)
			{
				if(longestChain[i] != null)
				{
					longestChain[i].StopBlink();
				}
			}
			longestChain.Clear();
			isBlinking = false;
		}
	}

	/// <summary>
	/// For each character bubble not already in the best group, flood-fills its connected group,
	/// with wildcards included, and keeps the largest. For example, groups of 2, 5 and 3 leave the
	/// 5-group blinking. When no group reaches 3, the shake icon is shown instead.
	/// </summary>
	public void BlinkLongestChain()
	{
		longestChain.Clear();
		for(int i = 0; i < bubbles.Count; i++)
		{
			if(bubbles[i].GetBubbleType() >= (int)GameConstants.BubbleTypes.CharacterA && !longestChain.Contains(bubbles[i]))
			{
				currentType = bubbles[i].GetBubbleType();
				highlightedBubbles.Add(bubbles[i]);
				GetBubbleNeighbors(bubbles[i]);
				if(highlightedBubbles.Count > longestChain.Count)
				{
					longestChain.Clear();
					foreach(Bubble b in highlightedBubbles)
					{
						longestChain.Add(b);
					}
				}
				highlightedBubbles.Clear();
			}
		}
		if(longestChain.Count >= 3)
		{
			for(int i = 0; i < longestChain.Count; i++)
			{
				longestChain[i].Blink();
			}
		}
		else
		{
			ShakeIcon.SetActive(true);
		}
	}

	/// <summary>
	/// Starts a chain on touch. The touch is ignored while the bubble is matched or the phone is
	/// shaking. Plain, treasure, Krabby Patty, TurboBlaster and LazyConnector bubbles start a chain
	/// with a dot. Other power-ups and danger bubbles only receive SelectedBubble, leaving the
	/// behaviour to their own component.
	/// </summary>
	public void SelectedBubble(Bubble b)
	{
		if(!b.GetMatched() && !GameplayConstants.Instance.GetShaking())
		{
			AudioController.Play("sfx_bubble_connect");

			// Any touch cancels the hint and restarts the idle timer.
			for(int i = 0; i < longestChain.Count; i++)
			{
				if(longestChain[i] != null)
				{
					longestChain[i].StopBlink();
				}
			}
			longestChain.Clear();
			isBlinking = true;
			blinkTimer = 0f;

			GameObject bubblePulse = (GameObject)Instantiate(BubbleSelectionPulse);
			bubblePulse.transform.position = b.transform.position;
			Destroy(bubblePulse, 1f);

			if(!(b is PowerUpBubble) || b is TurboBlasterBubble || b is LazyConnectorBubble)
			{
				if(!(b is DangerBubble))
				{
					// In normal mode the touched bubble becomes chain member "0", and its
					// reachable group is computed from it.
					if(!lazyConnector)
					{
						currentlySelected = b;
						selectedBubbles.Add(b);
						
						b.SelectedBubble();
						b.transform.name = "0";
						currentType = b.GetBubbleType();
						GetBubbleNeighbors(b);
						
						if(!(b is TreasureBubble) && !(b is KrabbyPattyBubble))
						{
							// Highlights are shown only when at least two candidates are
							// reachable.
							if(highlightedBubbles.Count > 1)
							{
								foreach(Bubble bs in highlightedBubbles)
								{
									bs.HighlightBubble();
								}
							}
						}
						else
						{
							if(b is KrabbyPattyBubble)
							{
								selectedKrabbyPatty = true;
							}
							// Treasure and Krabby Patty bubbles highlight their own
							// GetLongestChain result instead of the flood-fill group.
							List<Bubble> highlights = b.GetLongestChain();
							if(highlights.Count > 1)
							{
								foreach(Bubble bs in highlights)
								{
									bs.HighlightBubble();
								}
							}
						}
					}
					else if(highlightedBubbles.Contains(b))
					{
                        currentlySelected = b;
						currentlySelected.UnselectedBubble();
						selectedBubbles.Add(b);
						b.SelectedBubble();
						b.transform.name = "0";
						currentType = b.GetBubbleType();
					}
					else
					{
						return;
					}
					GameObject dot = (GameObject)Instantiate(SelectionDot);
					if(selectedKrabbyPatty)
					{
						dot.GetComponent<SpriteRenderer>().sprite = KrabbyPattySelectionDot;
					}
					selectionDots.Add(dot);
					dot.transform.position = b.transform.position + bubbleOffset + new Vector3(0f, 0f, -0.1f);
				}
				else
				{
					b.SelectedBubble();
				}
			}
			else
			{
				b.SelectedBubble();
			}
		}
	}

	/// <summary>
	/// Highlights every wildcard bubble (type below MagnetPower) and every bubble of the most
	/// common character type, and returns that type. Because the test is strictly greater, a tie
	/// goes to the type that reached the top count first in list order. The lookup after the loop
	/// expects at least one character bubble to exist.
	/// </summary>
	private int HighlightLargestBubbleAmount()
	{
		Dictionary<int, List<Bubble>> bubbleTypes = new Dictionary<int, List<Bubble>>();
		int maxAmount = 0;
		int type = 0;
		for(int i = 0; i < bubbles.Count;i++)
		{
			Bubble b = bubbles[i];
			int t = b.GetBubbleType();
			if(t < (int)GameConstants.BubbleTypes.MagnetPower)
			{
				highlightedBubbles.Add(b);
				b.HighlightBubble();
			}
			else if(t >= (int)GameConstants.BubbleTypes.CharacterA)
			{
				if(!bubbleTypes.ContainsKey(t))
				{
					bubbleTypes.Add(t, new List<Bubble>());
				}
				bubbleTypes[t].Add(b);
				if(bubbleTypes[t].Count > maxAmount)
				{
					maxAmount = bubbleTypes[t].Count;
					type = t;
				}
			}
		}
		
		for(int i = 0; i < bubbleTypes[type].Count; i++)
		{
			Bubble b = bubbleTypes[type][i];
			highlightedBubbles.Add(b);
			b.HighlightBubble();
		}
		return type;
	}
	
	/// <summary>
	/// Called for each bubble the drag passes over; repeated calls for currentlySelected are
	/// ignored. There are four outcomes. A selected TurboBlaster receives b and the selection ends.
	/// A highlighted neighbour (or any highlighted bubble under the lazy connector) extends the
	/// chain. An earlier chain member, once held long enough, trims the chain back to it. A danger
	/// bubble ends the selection.
	/// </summary>
	public void UpdateSelection(Bubble b)
	{
		if(b != currentlySelected)
		{
			if(currentlySelected is TurboBlasterBubble)
			{
				((TurboBlasterBubble)currentlySelected).PickedBubble(b);
				UnselectedBubble();
			}
			else if(highlightedBubbles.Contains(b) && (currentlySelected.GetNeighbors().Contains(b) || lazyConnector))
			{
				// Restarts the undo delay so backtracking always needs a fresh 250 ms hold.
				timeWaited = 0f;
				AudioObject connect = AudioController.Play("sfx_bubble_connect", 1f, 1f * 0.1f, 0f);
				if(connect != null)
				{
					// Pitch rises 0.25 per chain member; with three already selected it plays at
					// 1.75.
					connect.pitch = 0.25f * selectedBubbles.Count + 1f;
				}

				GameObject bubblePulse = (GameObject)Instantiate(BubbleSelectionPulse);
				bubblePulse.transform.position = b.transform.position;
				Destroy(bubblePulse, 1f);

				highlightedBubbles.Remove(b);
				// Named with the index b will occupy once it is added below.
				b.transform.name = selectedBubbles.Count.ToString();
				currentlySelected.UnselectedBubble();
				currentlySelected = b;
				selectedBubbles.Add(b);
				
				b.SelectedBubble();
				
				// A chain started on a wildcard takes the type of the first non-wildcard bubble
				// added afterwards.
				if(currentType < (int)GameConstants.BubbleTypes.MagnetPower)
				{
					currentType = b.GetBubbleType();
				}

				if(b is KrabbyPattyBubble)
				{
					selectedKrabbyPatty = true;
				}

				GameObject dot = (GameObject)Instantiate(SelectionDot);
				selectionDots.Add(dot);

				// Every dot is recoloured by chain length so the whole chain shares one colour:
				// under 5 cyan, 5–10 yellow, 11–15 magenta, 16 or more green. A Krabby Patty
				// anywhere in the chain overrides this with white and its own sprite.
				if(!selectedKrabbyPatty)
				{
					foreach(GameObject g in selectionDots)
					{
						if(selectedBubbles.Count < 5)
						{
							g.GetComponent<SpriteRenderer>().color = Color.cyan;
						}
						else if(selectedBubbles.Count < 11)
						{
							g.GetComponent<SpriteRenderer>().color = Color.yellow;
						}
						else if(selectedBubbles.Count < 16)
						{
							g.GetComponent<SpriteRenderer>().color = Color.magenta;
						}
						else
						{
							g.GetComponent<SpriteRenderer>().color = Color.green;
						}
					}
				}
				if(selectedKrabbyPatty)
				{
					foreach(GameObject g in selectionDots)
					{
						g.GetComponent<SpriteRenderer>().color = Color.white;
						g.GetComponent<SpriteRenderer>().sprite = KrabbyPattySelectionDot;
					}
				}
				dot.transform.position = b.transform.position + bubbleOffset + new Vector3(0f, 0f, -0.1f);

				LineRenderer lr = ((GameObject)Instantiate(SelectionLine)).GetComponent<LineRenderer>();
				selectionLines.Add(lr);

				if(!selectedKrabbyPatty)
				{
					foreach(LineRenderer l in selectionLines)
					{
						if(selectedBubbles.Count < 5)
						{
							l.material.SetColor("_TintColor", Color.cyan);
						}
						else if(selectedBubbles.Count < 11)
						{
							l.material.SetColor("_TintColor", Color.yellow);
						}
						else if(selectedBubbles.Count < 16)
						{
							l.material.SetColor("_TintColor", Color.magenta);
						}
						else
						{
							l.material.SetColor("_TintColor", Color.green);
						}
					}
				}
				if(selectedKrabbyPatty)
				{
					foreach(LineRenderer l in selectionLines)
					{
						l.material.SetColor("_TintColor", Color.white);
						l.material.mainTexture = KrabbyPattyLineRenderTex;
					}
				}
				
				// The new line links the previous chain member to b.
				if(selectedBubbles.Count - 2 >= 0)
				{
					lr.SetPosition(0, selectedBubbles[selectedBubbles.Count - 2].transform.position + bubbleOffset);
				}
				lr.SetPosition(1, b.transform.position + bubbleOffset);
				
				// In normal mode candidates are recomputed from b alone, so the chain only grows
				// from its end. Under the lazy connector the whole highlighted set stays
				// available.
				if(!lazyConnector)
				{
					foreach(Bubble bs in highlightedBubbles)
					{
						if(bs != null)
						{
							bs.UnselectedBubble();
						}
					}
					highlightedBubbles.Clear();
					
					GetBubbleNeighbors(b);
					
					foreach(Bubble bs in highlightedBubbles)
					{
						bs.HighlightBubble();
					}
				}
			}
			else if(selectedBubbles.Contains(b) && !lazyConnector)
			{
				// Backtracking needs the pointer to stay over an earlier member for more than
				// undoWaitTime ms of accumulated frame time.
				if(timeWaited <= undoWaitTime)
				{
					timeWaited += Time.deltaTime * 1000f;
				}
				else
				{
					timeWaited = 0f;
					// Trims from the tail down to b. For example, in a chain of 6 with b at index
					// 2, the loop runs for i = 5, 4 and 3, removing three members with their lines
					// and dots and leaving b as currentlySelected.
					int bIndex = selectedBubbles.IndexOf(b);
					for(int i = selectedBubbles.Count - 1; i > bIndex; i--)
					{
						selectedBubbles.Remove(currentlySelected);
						// Removing a Krabby Patty restores the normal line texture and dot sprite
						// for the rest of the chain.
						if(currentlySelected is KrabbyPattyBubble)
						{
							selectedKrabbyPatty = false;
							foreach(LineRenderer l in selectionLines)
							{
								l.material.mainTexture = NormalLineRenderMat;
							}
							foreach(GameObject g in selectionDots)
							{
								g.GetComponent<SpriteRenderer>().sprite = NormalSelectionDot;
							}
						}
						currentlySelected.UnselectedBubble();
						currentlySelected = selectedBubbles[selectedBubbles.Count - 1];
						Destroy(selectionLines[selectionLines.Count - 1].gameObject);
						selectionLines.RemoveAt(selectionLines.Count - 1);
						Destroy(selectionDots[selectionDots.Count - 1].gameObject);
						selectionDots.RemoveAt(selectionDots.Count - 1);
					}
					
					// Recolours by the shortened length; this is skipped while a Krabby Patty is
					// still in the chain.
					if(!selectedKrabbyPatty)
					{
						foreach(GameObject g in selectionDots)
						{
							if(selectedBubbles.Count < 5)
							{
								g.GetComponent<SpriteRenderer>().color = Color.cyan;
							}
							else if(selectedBubbles.Count < 11)
							{
								g.GetComponent<SpriteRenderer>().color = Color.yellow;
							}
							else if(selectedBubbles.Count < 16)
							{
								g.GetComponent<SpriteRenderer>().color = Color.magenta;
							}
							else
							{
								g.GetComponent<SpriteRenderer>().color = Color.green;
							}
						}
						
						foreach(LineRenderer l in selectionLines)
						{
							if(selectedBubbles.Count < 5)
							{
								l.material.SetColor("_TintColor", Color.cyan);
							}
							else if(selectedBubbles.Count < 11)
							{
								l.material.SetColor("_TintColor", Color.yellow);
							}
							else if(selectedBubbles.Count < 16)
							{
								l.material.SetColor("_TintColor", Color.magenta);
							}
							else
							{
								l.material.SetColor("_TintColor", Color.green);
							}
						}
					}
					
					AudioObject connect = AudioController.Play("sfx_bubble_connect");
					if(connect != null)
					{
						// Unlike when extending, this pitch has no +1, so a 2-member chain plays
						// at 0.5.
						connect.pitch = 0.25f * selectedBubbles.Count;
					}

					currentlySelected.SelectedBubble();
					
					foreach(Bubble bs in highlightedBubbles)
					{
						bs.UnselectedBubble();
					}
					highlightedBubbles.Clear();
					
					// Candidates are recomputed from b. A treasure that is now the only member
					// falls back to its GetLongestChain highlight, matching SelectedBubble.
					currentType = b.GetBubbleType();
					GetBubbleNeighbors(b);
					if(!(b is TreasureBubble))
					{
						foreach(Bubble bb in highlightedBubbles)
						{
							bb.HighlightBubble();
						}
					}
					else
					{
						if(selectedBubbles.Count > 1)
						{
							foreach(Bubble bb in highlightedBubbles)
							{
								bb.HighlightBubble();
							}
						}
						else
						{
							List<Bubble> highlights = b.GetLongestChain();
							if(highlights.Count > 1)
							{
								foreach(Bubble bb in highlights)
								{
									bb.HighlightBubble();
								}
							}
						}
					}
				}
			}
			else if(b is DangerBubble)
			{
				b.SelectedBubble();
				UnselectedBubble(true);
			}
		}
	}
	
	/// <summary>
	/// Recursive depth-first flood fill into highlightedBubbles; recursion depth grows with group
	/// size. A neighbour joins when it is unvisited and unselected, and it matches currentType, or
	/// is a wildcard, or currentType is a wildcard and the neighbour is a character. Power-up types
	/// at MagnetPower and above but below CharacterA join only on an exact type match.
	/// </summary>
	private void GetBubbleNeighbors(Bubble b)
	{
		List<Bubble> neighbors = b.GetNeighbors();
		foreach(Bubble n in neighbors)
		{
			if(n != null)
			{
				if(!highlightedBubbles.Contains(n) && !selectedBubbles.Contains(n))
				{
					if(n.GetBubbleType() == currentType || n.GetBubbleType() < (int)GameConstants.BubbleTypes.MagnetPower || (currentType < (int)GameConstants.BubbleTypes.MagnetPower && n.GetBubbleType() >= (int)GameConstants.BubbleTypes.CharacterA))
					{
						highlightedBubbles.Add(n);
						GetBubbleNeighbors(n);
					}
				}
			}
			else
			{
				// A null neighbour is passed back to b through CheckForNullNeighbors.
				b.CheckForNullNeighbors();
			}
		}
	}
	
	/// <summary>
	/// Ends the selection on release or on a danger touch. The chain pops when it has more than two
	/// members, or when it holds a Krabby Patty and did not end on a danger bubble.
	/// </summary>
	public void UnselectedBubble(bool dangerBubble = false)
	{
		isBlinking = false;
        blinkTimer = 0f;

		bool krabbyPatty = false;
		foreach(Bubble b in selectedBubbles)
		{
			if(b is KrabbyPattyBubble)
			{
				krabbyPatty = true;
			}
		}

        if(selectedBubbles.Count > 2 || (krabbyPatty && !dangerBubble))
		{
			// StartCoroutine runs PopBubbles up to its first yield immediately. The chain is
			// therefore copied and selectedBubbles cleared before the cleanup below runs.
			StartCoroutine(PopBubbles());
		}
		else
		{
			foreach(Bubble b in selectedBubbles)
			{
				b.UnselectedBubble();
				if(!(b is TreasureBubble))
				{
					// A chain too short to pop restores its members' names; treasures get
					// "Treasure" and all others "Bubble".
					b.name = "Bubble";
				}
				else
				{
					b.name = "Treasure";
				}
			}
			selectedBubbles.Clear();
		}
		
		foreach(Bubble b in highlightedBubbles)
		{
			b.UnselectedBubble();
		}
		
		foreach(LineRenderer l in selectionLines)
		{
			Destroy(l.gameObject);
		}
		
		foreach(GameObject g in selectionDots)
		{
			Destroy(g);
		}
		
		highlightedBubbles.Clear();
		selectionLines.Clear();
		selectionDots.Clear();
		selectedKrabbyPatty = false;
		// Lazy connector mode lasts for one selection only.
		lazyConnector = false;
	}

	/// <summary>
	/// Adds one bubble at a random spawner unless the game is over. The launch sound is not
	/// restarted while it is still playing, so a burst of spawns plays it once. For example, a draw
	/// of 0.12 lands in the treasure band; if a treasure already exists, it fails the power-up
	/// band's lower bound and becomes a character.
	/// </summary>
	public void SpawnBubble()
	{
		if(!gameOver)
		{
			if(!AudioController.IsPlaying("sfx_bubble_launch"))
			{
				AudioController.Play("sfx_bubble_launch");
			}
			GameObject tmp = null;
			int type = (int)GameConstants.BubbleTypes.CharacterA;
			
			float randPower = Random.value;
			if(randPower < krabbyPattyPercentage && !isKrabbyPatty)
			{
				isKrabbyPatty = true;
				tmp = (GameObject)Instantiate(Bubble);
				tmp.AddComponent<KrabbyPattyBubble>();
				tmp.GetComponent<Bubble>().Init((int)GameConstants.BubbleTypes.KrabbyPatty, KrabbyPattyBubbleSprite);
			}
			else if(randPower >= krabbyPattyPercentage && randPower < krabbyPattyPercentage + treasurePercentage && !isTreasureBubble)
			{
				// Random.Range with ints excludes the upper bound, so the + 1 includes
				// MultiplierX6.
				type = Random.Range((int)GameConstants.BubbleTypes.MultiplierX2, (int)GameConstants.BubbleTypes.MultiplierX6 + 1);
				switch(type)
				{
				case (int)GameConstants.BubbleTypes.MultiplierX2:
					tmp = (GameObject)Instantiate(MultiplierBubbleX2);
					break;
				case (int)GameConstants.BubbleTypes.MultiplierX4:
					tmp = (GameObject)Instantiate(MultiplierBubbleX4);
					break;
				case (int)GameConstants.BubbleTypes.MultiplierX6:
					tmp = (GameObject)Instantiate(MultiplierBubbleX6);
					break;
				}
				
				isTreasureBubble = true;
				tmp.AddComponent<TreasureBubble>();
				tmp.GetComponent<Bubble>().Init(type);
			}
			else if(randPower >= treasurePercentage + krabbyPattyPercentage && randPower < treasurePercentage + powerupPercentage + krabbyPattyPercentage + extraPowerupPercentage && isPowerupBubble < powerupBubbleLimit)
			{
				tmp = (GameObject)Instantiate(Bubble);
				
				isPowerupBubble += 1;

				// The level name decides which of three power-up components is added. The same
				// index selects the sprite and sets the type to MagnetPower plus the index.
				switch(currentLevel)
				{
				case "BikiniBottom":
					{
						type = Random.Range(0, GameplayConstants.POWERUP_COUNT);
						switch(type)
						{
						case 0:
							tmp.AddComponent<MagnetBubble>();
							break;
						case 1:
							tmp.AddComponent<TimeShifterBubble>();
							break;
						case 2:
							tmp.AddComponent<BombBubble>();
							break;
						}
					}

					break;
				
				case "JellyfishFields":
					{
						type = Random.Range(0, GameplayConstants.POWERUP_COUNT);
						switch(type)
						{
						case 0:
							tmp.AddComponent<TurboBlasterBubble>();
							break;
						case 1:
							tmp.AddComponent<LazyConnectorBubble>();
							break;
						case 2:
							tmp.AddComponent<VolcanoSauceBubble>();
							break;
						}
					}
					break;
				}

				tmp.GetComponent<Bubble>().Init((int)GameConstants.BubbleTypes.MagnetPower + type, PowerupBubbleSprites[type]);
			}
			else
			{
				tmp = (GameObject)Instantiate(Bubble);
				type = Random.Range(0, CharacterBubbleSprites.Length);

				tmp.AddComponent<CharacterBubble>();

				tmp.GetComponent<Bubble>().Init((int)GameConstants.BubbleTypes.CharacterA + type, CharacterBubbleSprites[type]);
			}
			
			// New bubbles are parented under this object and tracked in bubbles.
			tmp.transform.parent = transform;
			tmp.transform.position = BubbleSpawners[Random.Range(0, BubbleSpawners.Length)].position;
			bubbles.Add(tmp.GetComponent<Bubble>());
		}
	}
	
	/// <summary>
	/// Pops the released chain. The chain is copied, each member is marked matched and the
	/// selection is cleared before any yield. One score update covers the whole chain. Bubbles are
	/// then removed one every 0.075 s, the board is nudged, and one replacement is spawned every
	/// 0.1 s per popped bubble.
	/// </summary>
	private IEnumerator PopBubbles()
	{
		bool krabbyPatty = false;
		bool x2Bubble = false;
		bool x4Bubble = false;
		bool x6Bubble = false;
		inputManager.SetActiveGamePlayControls(false);
		int multiplier = 1;
		int enlarged = 0;
		Vector3 multiplierPos = Vector3.zero;
		Vector3 krabbyPattyPos = Vector3.zero;
		GameObject pop = BubblePopParticle;
		List<Bubble> poppingBubbles = new List<Bubble>();
		
		foreach(Bubble b in selectedBubbles)
		{
			poppingBubbles.Add(b);
			b.Matched();
		}
		selectedBubbles.Clear();
		inputManager.SetActiveGamePlayControls(true);

		// Chains longer than four earn ReachedBonus time at the last bubble.
		if(poppingBubbles.Count > 4)
		{
			gameplayUIManager.AddTime((int)GameConstants.ScoreTypes.ReachedBonus, poppingBubbles[poppingBubbles.Count - 1].transform.position);
		}
		
		foreach(Bubble b in poppingBubbles)
		{
			// Specials in the chain clear their spawn flags so they can appear again. A Krabby
			// Patty fixes the pop particle, and treasures then no longer change it.
			if(b is KrabbyPattyBubble)
			{
				isKrabbyPatty = false;
				krabbyPatty = true;
				pop = BubblePopKrabbyPattyParticle;
				krabbyPattyPos = b.transform.position;
			}
			else if(b is TreasureBubble)
			{
				int m = b.GetBubbleType();
				if(!krabbyPatty)
				{
					switch(m)
					{
					case (int)GameConstants.BubbleTypes.MultiplierX2:
						pop = BubblePopMultiplierX2Particle;
						x2Bubble = true;
						break;
					case (int)GameConstants.BubbleTypes.MultiplierX4:
						pop = BubblePopMultiplierX4Particle;
						x4Bubble = true;
						break;
					case (int)GameConstants.BubbleTypes.MultiplierX6:
						pop = BubblePopMultiplierX6Particle;
						x6Bubble = true;
						break;
					}
				}
				multiplierPos = b.transform.position;
				// The score multiplier is twice the treasure's type value.
				multiplier = 2 * m;
				isTreasureBubble = false;
			}
			else if(b is PowerUpBubble && !((PowerUpBubble)b).GetSandyBubble())
			{
				if(isPowerupBubble > 0)
				{
					isPowerupBubble -= 1;
				}
			}
			else if(b is DangerBubble)
			{
				currentDangerBubbles--;
			}

			// An enlarged bubble switches the particle to the run particle, overriding earlier
			// choices.
			if(b.GetEnlarged())
			{
				enlarged++;
				pop = PatrickRunParticle;
			}
		}
		
		// Sound priority is Krabby Patty, then 6x, 4x, 2x, then chains over four, then the normal
		// match sound.
		string audio = "sfx_normal_match";
		if(krabbyPatty)
		{
			audio = "sfx_krabby_patty_burst";
		}
		else if(x6Bubble)
		{
			audio = "sfx_6x_bubble_pop";
		}
		else if(x4Bubble)
		{
			audio = "sfx_4x_bubble_pop";
		}
		else if(x2Bubble)
		{
			audio = "sfx_2x_bubble_pop";
		}
		else if(poppingBubbles.Count > 4)
		{
			audio = "sfx_extended_match";
		}

		int counter = 0;

		gameplayUIManager.UpdateScore(poppingBubbles.Count, currentType, multiplier, krabbyPatty, enlarged, multiplierPos, krabbyPattyPos);

		int alternate = 0;
		int current = 0;
		// When GetRemoveAlpha is set, only every (alternate + 1)th bubble gets a particle.
		// Starting current at alternate makes the first bubble always get one. For example, with
		// 13 bubbles (alternate 2) the 1st, 4th, 7th, 10th and 13th bubbles get particles; with 4
		// or fewer, every bubble does.
		if(poppingBubbles.Count > 4)
		{
			alternate = 1;
			current = 1;
		}
		if(poppingBubbles.Count > 12)
		{
			alternate = 2;
			current = 2;
		}
		foreach(Bubble b in poppingBubbles)
		{
			if(b != null)
			{
				b.Matched();
				bubbles.Remove(b);
				if(!SaveController.Instance.GetRemoveAlpha())
				{
					GameObject g = (GameObject)Instantiate(pop);
					g.transform.position = b.transform.position + new Vector3(0f, 0f, -0.1f);
					Destroy(b.gameObject);
					Destroy(g, 1f);
				}
				else
				{
					if(current == alternate)
					{
						GameObject g = (GameObject)Instantiate(pop);
						g.transform.position = b.transform.position + new Vector3(0f, 0f, -0.1f);
						Destroy(b.gameObject);
						Destroy(g, 1f);
						current = 0;
					}
					else
					{
						Destroy(b.gameObject);
						current++;
					}
				}
				counter++;
				AudioController.Play(audio);
				yield return new WaitForSeconds(0.075f);
			}
		}

		foreach(Bubble b in bubbles)
		{
			if(b != null)
			{
				b.ResetNeighborChecker();
				// Each survivor is reset for neighbour checks and pushed 1–2 units left or right
				// and 2 units up, so the board resettles.
				b.rigidbody2D.AddForce(new Vector2(Random.Range(1f, 2f) * (Random.value > 0.5f ? 1 : -1), 2f), ForceMode2D.Impulse);
			}
		}

		// counter includes only the bubbles actually destroyed, so the board returns to its size
		// before the pop.
		for(int i = 0; i < counter; i++)
		{
			SpawnBubble();
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	/// <summary>
	/// Applies the named player's power to the board, then resets neighbour checks on every bubble
	/// because types or membership have changed.
	/// </summary>
	public void PowerPlayerActivated(string player)
	{
		int amount;
		List<int> indices = new List<int>();
		List<Bubble> sandyBubbles = new List<Bubble>();
		switch(player)
		{
		case "SpongeBob":
			// Converts a third of the board, truncated, into the player's own bubble type: 20
			// bubbles give 6. Each pick is a distinct character bubble, tracked by index.
			amount = (int)(bubbles.Count * 0.33f);
			for(int i = 0; i < amount; i++)
			{
				bool foundIndex = false;
				while(!foundIndex)
				{
					int randBubble = Random.Range(0, bubbles.Count);
					if(bubbles[randBubble].GetBubbleType() >= (int)GameConstants.BubbleTypes.CharacterA && !indices.Contains(randBubble))
					{
						indices.Add(randBubble);
						foundIndex = true;

						GameObject p = (GameObject)Instantiate(PowerPlayerActivationParticle);
						p.transform.position = bubbles[randBubble].transform.position;
						Destroy(p, 1f);
						bubbles[randBubble].Init((int)GameConstants.BubbleTypes.CharacterA + CharacterBubbleSprites.Length - 1, CharacterBubbleSprites[CharacterBubbleSprites.Length - 1]);
					}
				}
			}
			break;
		case "Patrick":
			// Enlarges 10 distinct character bubbles that are not already enlarged.
			amount = 10;
			for(int i = 0; i < amount; i++)
			{
				bool foundIndex = false;
				while(!foundIndex)
				{
					int randBubble = Random.Range(0, bubbles.Count);
					if(bubbles[randBubble].GetBubbleType() >= (int)GameConstants.BubbleTypes.CharacterA && !indices.Contains(randBubble) && !bubbles[randBubble].GetEnlarged())
					{
						indices.Add(randBubble);
						foundIndex = true;
						GameObject g = (GameObject)Instantiate(PatrickGrowParticle);
						g.transform.position = bubbles[randBubble].transform.position;
						Destroy(g, 1f);
						bubbles[randBubble].EnlargeBubble();
					}
				}
			}
			break;
		case "Sandy":
			// Converts 2 to 4 heat-free character bubbles into power-ups in place; Random.Range(2,
			// 5) excludes 5. The Bubble component is removed from the same GameObject and a
			// level-specific power-up is added. It is marked as a Sandy bubble so it is not
			// counted against isPowerupBubble. It is also added to sandyBubbles so it cannot be
			// picked again.
			amount = Random.Range(2, 5);
			for(int i = 0; i < amount; i++)
			{
				bool foundIndex = false;
				while(!foundIndex)
				{
					int randBubble = Random.Range(0, bubbles.Count);
					if(bubbles[randBubble].GetBubbleType() >= (int)GameConstants.BubbleTypes.CharacterA && ! sandyBubbles.Contains(bubbles[randBubble]) && bubbles[randBubble] != null && !bubbles[randBubble].GetHeat())
					{
						sandyBubbles.Add(bubbles[randBubble]);
						foundIndex = true;
						GameObject g = (GameObject)Instantiate(SandyActivateParticle);
						g.transform.position = bubbles[randBubble].transform.position;
						Destroy(g, 1f);
						GameObject tmp = bubbles[randBubble].gameObject;
						bubbles[randBubble].Matched();
						bubbles.RemoveAt(randBubble);
						Destroy(tmp.GetComponent<Bubble>());
						int type = randBubble;
						switch(currentLevel)
						{
						case "BikiniBottom":
							{
								type = Random.Range(0, GameplayConstants.POWERUP_COUNT);
								switch(type)
								{
								case 0:
									tmp.AddComponent<MagnetBubble>();
									break;
								case 1:
									tmp.AddComponent<TimeShifterBubble>();
									break;
								case 2:
									tmp.AddComponent<BombBubble>();
									break;
								}
							}
							
							break;
							
						case "JellyfishFields":
							{
								type = Random.Range(0, GameplayConstants.POWERUP_COUNT);
								switch(type)
								{
								case 0:
									tmp.AddComponent<TurboBlasterBubble>();
									break;
								case 1:
									tmp.AddComponent<LazyConnectorBubble>();
									break;
								case 2:
									tmp.AddComponent<VolcanoSauceBubble>();
									break;
								}
							}
							break;
						}

						tmp.GetComponent<PowerUpBubble>().Init((int)GameConstants.BubbleTypes.MagnetPower + type, PowerupBubbleSprites[type]);
						tmp.GetComponent<PowerUpBubble>().SetSandyBubble();
						bubbles.Add(tmp.GetComponent<PowerUpBubble>());
						sandyBubbles.Add(tmp.GetComponent<PowerUpBubble>());
					}
				}
			}
			break;
		case "Plankton":
			StartCoroutine(DoPlanktonPower());
			break;
		case "Squidward":
			// squidType ranges from 2 to Length - 1, so the sprite index Length - squidType runs
			// from Length - 2 down to 1. Slot 0 and the player's last slot are never chosen; with
			// 6 sprites, indices 4 to 1 are possible. Only character bubbles above y = 2.5 are
			// converted.
			int squidType = Random.Range(2, CharacterBubbleSprites.Length);
			SquidwardActivationParticle.Stop();
			SquidwardActivationParticle.Play();
			AudioController.Play("SquidwardPlayerPower");
			for(int i = 0; i < bubbles.Count; i++)
			{
				if(bubbles[i].GetBubbleType() >= (int)GameConstants.BubbleTypes.CharacterA)
				{
					if(bubbles[i].transform.position.y > 2.5)
					{
						bubbles[i].Init((int)GameConstants.BubbleTypes.CharacterA + CharacterBubbleSprites.Length - squidType, CharacterBubbleSprites[CharacterBubbleSprites.Length - squidType]);
					}
				}
			}
			break;
		}
		for(int i = 0; i < bubbles.Count; i++)
		{
			if(bubbles[i] != null)
			{
				bubbles[i].ResetNeighborChecker();
			}
		}
	}

	/// <summary>
	/// Partitions the board into connected groups, starting a flood fill from every bubble not yet
	/// claimed and using that bubble's type. Members already claimed are dropped, and groups with
	/// more than two members are kept. Per-group type, multiplier and Krabby Patty data feed one
	/// UpdateScore call each. All groups are destroyed in the same frame, then one bubble is
	/// spawned per removed bubble, 0.1 s apart.
	/// </summary>
	private IEnumerator DoPlanktonPower()
	{
		List<List<Bubble>> planktonBubbles = new List<List<Bubble>>();
		List<Bubble> allPlanktonBubbles = new List<Bubble>();
		List<int> types = new List<int>();
		List<int> multiplier = new List<int>();
		List<Vector3> multiplierPos = new List<Vector3>();
		List<Vector3> krabbyPattyPos = new List<Vector3>();
		List<bool> krabbyPatty = new List<bool>();
		planktonBubbles.Clear();
		for(int i = 0; i < bubbles.Count; i++)
		{
			if(!allPlanktonBubbles.Contains(bubbles[i]))
			{
				currentType = bubbles[i].GetBubbleType();
				highlightedBubbles.Add(bubbles[i]);
				GetBubbleNeighbors(bubbles[i]);
				
				for(int j = highlightedBubbles.Count - 1; j >= 0; j--)
				{
					if(allPlanktonBubbles.Contains(highlightedBubbles[j]))
					{
						highlightedBubbles.RemoveAt(j);
					}
				}
				if(highlightedBubbles.Count > 2)
				{
					types.Add(currentType);
					multiplier.Add(1);
					multiplierPos.Add(Vector3.zero);
					krabbyPattyPos.Add(Vector3.zero);
					krabbyPatty.Add(false);
					planktonBubbles.Add(new List<Bubble>());
					foreach(Bubble b in highlightedBubbles)
					{
						if(b is KrabbyPattyBubble)
						{
							isKrabbyPatty = false;
							krabbyPatty[krabbyPatty.Count - 1] = true;
							krabbyPattyPos[krabbyPattyPos.Count - 1] = b.transform.position;
						}
						else if(b is TreasureBubble)
						{
							int m = b.GetBubbleType();
				
							// As in PopBubbles, a treasure sets its group's multiplier to twice
							// its type value.
							multiplier[multiplier.Count - 1] = 2 * m;
							multiplierPos[multiplierPos.Count - 1] = b.transform.position;
							isTreasureBubble = false;
						}
						else if(b is PowerUpBubble && !((PowerUpBubble)b).GetSandyBubble())
						{
							if(isPowerupBubble > 0)
							{
								isPowerupBubble -= 1;
							}
						}
						else if(b is DangerBubble)
						{
							currentDangerBubbles--;
						}
						
						planktonBubbles[planktonBubbles.Count - 1].Add(b);
						allPlanktonBubbles.Add(b);
						b.HighlightBubble();
					}
				}
				highlightedBubbles.Clear();
			}
		}

		int totalCounter = 0;
		for(int i = 0; i < planktonBubbles.Count; i++)
		{
			int counter= 0;
			foreach(Bubble b in planktonBubbles[i])
			{
				b.Matched();
				bubbles.Remove(b);
				GameObject g = (GameObject)Instantiate(PowerPlayerActivationParticle);
				g.transform.position = b.transform.position + new Vector3(0f, 0f, -0.1f);
				Destroy(b.gameObject);
				Destroy(g, 1f);
				counter++;
				totalCounter++;
			}
			gameplayUIManager.UpdateScore(counter, types[i], multiplier[i], krabbyPatty[i], 0, multiplierPos[i], krabbyPattyPos[i]);
		}

		for(int i = 0; i < totalCounter; i++)
		{
			SpawnBubble();
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Only updates bookkeeping: b leaves bubbles, its power-up or danger count is released, and a
	/// replacement is spawned. The GameObject is not destroyed here.
	/// </summary>
	public void RemoveSpecialBubble(Bubble b)
	{
		bubbles.Remove(b);
		
		if(b is PowerUpBubble && !((PowerUpBubble)b).GetSandyBubble())
		{
			if(isPowerupBubble > 0)
			{
				isPowerupBubble -= 1;
			}
		}
		else if(b is DangerBubble)
		{
			currentDangerBubbles--;
		}
		SpawnBubble();
	}

	/// <summary>
	/// Bomb removal: shakes this object starting from its current position and destroys the list
	/// with the default pop particle.
	/// </summary>
	public void DestroyBubbles(List<Bubble> destroyBubbles, Vector3 pos)
	{
		cameraStartPosition = transform.position;
		cameraShake = true;
		StartCoroutine(StartDestroyBubbles(destroyBubbles, "BubblePopParticle", pos, true));
	}

	/// <summary>
	/// Scores the whole list once, releases each special's spawn flag, and destroys every bubble in
	/// one frame. It then spawns one replacement per bubble every 0.1 s. An empty particle name
	/// shows nothing, "BubblePopParticle" uses the serialized prefab, and any other name is loaded
	/// from Resources.
	/// </summary>
	private IEnumerator StartDestroyBubbles(List<Bubble> destroyBubbles, string particle, Vector3 pos, bool bomb)
	{
		int counter = 0;

		gameplayUIManager.AddBombScore(destroyBubbles, pos, bomb);

		foreach(Bubble b in destroyBubbles)
		{
			if(b is KrabbyPattyBubble)
			{
				isKrabbyPatty = false;
			}
			else if(b is TreasureBubble)
			{
				isTreasureBubble = false;
			}
			else if(b is PowerUpBubble && !((PowerUpBubble)b).GetSandyBubble())
			{
				if(isPowerupBubble > 0)
				{
					isPowerupBubble -= 1;
				}
			}
			else if(b is DangerBubble)
			{
				currentDangerBubbles--;
			}

			if(particle != string.Empty)
			{
				if(particle != "BubblePopParticle")
				{
					GameObject g = (GameObject)Instantiate(Resources.Load(particle));
					g.transform.position = b.transform.position;
					Destroy(g, 2f);
				}
				else
				{
					GameObject g = (GameObject)Instantiate(BubblePopParticle);
					g.transform.position = b.transform.position;
					Destroy(g, 2f);
				}
			}
			b.Matched();
			bubbles.Remove(b);
			Destroy(b.gameObject);
			counter++;
		}
		
		for(int i = 0; i < counter; i++)
		{
			SpawnBubble();
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	/// <summary>
	/// Same removal as a bomb but without the shake, using the TurboBlaster particle from
	/// Resources, and with bomb set to false for scoring.
	/// </summary>
	public void ActivateTurboBlaster(List<Bubble> destroyBubbles, Vector3 pos)
	{
		StartCoroutine(StartDestroyBubbles(destroyBubbles, "TurboBlaster", pos, false));
	}

	/// <summary>
	/// Removes one bubble, even in the middle of a chain. The type is read first because the bubble
	/// is destroyed before scoring.
	/// </summary>
	public void VolcanoSauceDestroyBubble(Bubble b)
	{
		int type = b.GetBubbleType();
		if(b is KrabbyPattyBubble)
		{
			isKrabbyPatty = false;
		}
		else if(b is TreasureBubble)
		{
			isTreasureBubble = false;
		}
		else if(b is PowerUpBubble && !((PowerUpBubble)b).GetSandyBubble())
		{
			if(isPowerupBubble > 0)
			{
				isPowerupBubble -= 1;
			}
		}
		else if(b is DangerBubble)
		{
			currentDangerBubbles--;
		}

		GameObject g = (GameObject)Instantiate(BubblePopParticle);
		g.transform.position = b.transform.position;
		Destroy(g, 2f);

		if(highlightedBubbles.Contains(b))
		{
			highlightedBubbles.Remove(b);
		}

		if(selectedBubbles.Contains(b))
		{
			int index = selectedBubbles.IndexOf(b);
			selectedBubbles.Remove(b);
			Destroy(selectionDots[index]);
			selectionDots.RemoveAt(index);
			if(index > 0)
			{
				Destroy(selectionLines[index - 1].gameObject);
				selectionLines.RemoveAt(index - 1);
			}
		}

		if(longestChain.Contains(b))
		{
			longestChain.Remove(b);
		}

		b.Matched();
		bubbles.Remove(b);
		Destroy(b.gameObject);

		gameplayUIManager.AddVolcanoSauceScore(type);

		SpawnBubble();
	}

	/// <summary>
	/// Stops all blinking and drops the selection visuals. The bubbles field itself is returned, so
	/// later changes to the board also appear in the returned list.
	/// </summary>
	public List<Bubble> GameOver()
	{
		gameOver = true;
        ShakeIcon.SetActive(false);
		foreach(Bubble b in bubbles)
		{
			if(b != null)
			{
				b.StopBlink();
			}
		}
		foreach(LineRenderer l in selectionLines)
		{
			Destroy(l.gameObject);
		}
		
		foreach(GameObject g in selectionDots)
		{
			Destroy(g);
		}
		
		selectionLines.Clear();
		selectionDots.Clear();
		return bubbles;
	}

	/// <summary>
	/// Enters lazy connector mode until the next UnselectedBubble and returns the character type
	/// that was highlighted.
	/// </summary>
	public int ActivateLazyConnector()
	{
		lazyConnector = true;
		return HighlightLargestBubbleAmount();
	}

	/// <summary>
	/// Highlighted bubbles are also recorded, so the next UnselectedBubble clears their highlight.
	/// </summary>
	public void SelectedTurboBlaster(List<Bubble> neighbors)
	{
		foreach(Bubble b in neighbors)
		{
			if(b != null)
			{
				b.HighlightBubble();
				highlightedBubbles.Add(b);
			}
		}
	}

	/// <summary>
	/// Ignored after game over or while paused. The string form of StopCoroutine and StartCoroutine
	/// restarts the one-second particle timer on every shake. Each bubble then receives the shake
	/// vector as an impulse.
	/// </summary>
	public void ShookPhone(Vector3 input)
	{
		if(!gameOver && !SaveController.Instance.getGamePaused())
		{
				StopCoroutine("StopBubbles");
				ShakeBubbles.Play();
				StartCoroutine("StopBubbles");
				ShakeIcon.SetActive(false);
				GameplayConstants.Instance.ShookPhone();
				for(int i = 0; i < bubbles.Count; i++)
				{
					bubbles[i].rigidbody2D.AddForce(input, ForceMode2D.Impulse);
				}
		}
	}

	/// <summary>
	/// Stops the shake particles one second after the last shake.
	/// </summary>
	private IEnumerator StopBubbles()
	{
		yield return new WaitForSeconds(1f);
		ShakeBubbles.Stop();
	}
}
