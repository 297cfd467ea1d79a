/*
 * Holds game-wide count constants and a scene singleton that places and animates the playfield's
 * edge objects. On start it picks a horizontal offset from the screen resolution, places the side
 * blockers and flashing sprites in mirrored pairs, and records the blocker positions as rest
 * points. Each unpaused frame, a strong gyro z rotation rate adds to a tilt clamped to ±7, and the
 * top blocker, waves and optional sky are tweened toward that tilt. Other code triggers the
 * magnet, shake and flash effects through public methods.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class GameplayConstants : MonoBehaviour 
{
	public const int TREASURE_COUNT = 4;
	public const int POWERUP_COUNT = 3;
	public const int DANGER_COUNT = 0;
	/// <summary>
	/// Equals 4 + 3 + 0 from the three counts above and is not computed from them, so it must be
	/// changed by hand alongside them.
	/// </summary>
	public const int TOTAL_COUNT = 7;
		
	public const int CHARACTER_COUNT = 5;
	public const float MULTIPLIER_TEXT_MAX_X = 1.923547f;	

	/// <summary>
	/// Start always overwrites this, while Init sets it only when it is still null.
	/// </summary>
	public static GameplayConstants Instance;
		
	[SerializeField]
	private GameObject bottomBlocker;
	[SerializeField]
	private GameObject leftBlocker;
	[SerializeField]
	private GameObject rightBlocker;
	[SerializeField]
	private GameObject topBlocker;
	[SerializeField]
	private GameObject waves;

	[SerializeField]
	private Transform sky;
	
	[SerializeField]
	private Transform flashingObjects;
	private Vector3 leftBlockerStartPos;
	private Vector3 rightBlockerStartPos;

	private bool iPad;
	private bool iPhone5;

	private float currentGyroPos = 0;
	/// <summary>
	/// Set after a tilt update so that the next frame takes the else branch and clears it, which
	/// applies the tilt at most every other frame while rotation stays strong.
	/// </summary>
	private bool didUpdate = false;
	private bool isFlashing = false;

	/// <summary>
	/// Sized to 4 in Start and indexed by child of flashingObjects, so it assumes at most four
	/// children.
	/// </summary>
	private Tweener[] flashTweens;

	//set to true once we know at least 1 second has passed
	//and we're out of the initial loading stage. we have to do this
	//because at first the framerate is usually very noisy
	private bool frameRateChecker = false;

	private bool isShaking = false;

	/// <summary>
	/// Step used by WaveTest; its sign flips once the tilt reaches ±7.
	/// </summary>
	private float gyroMover = 0.5f;


	// Use this for initialization
	void Start () 
	{
		Input.gyro.enabled = false;
		Input.gyro.enabled = true;

		flashTweens = new Tweener[4];

		Instance = this;

		//default values
		float blockerX = -3.31f;
		float flashingObjectX = -2.38339f;
		float add = 0;
				
		// The checks below run in order and a later match overrides an earlier one. For example,
		// 1280x800 first gets -0.554385 from the 1280 check, then -0.325 from the 800 check, and
		// no later check matches, so the result is -0.325.
		add = 0;
	
		if(Screen.width == 1536 || Screen.height == 1536)//ipads, 4x
		{
			add = -0.954385f;
		}
		
		if((Screen.width == 1280 && Screen.height != 720) || (Screen.height == 1280 && Screen.width != 720))
		{
			add = -0.554385f;
		}

		if(Screen.width == 1600 || Screen.height == 1600)//ipad air, 4x
		{
			add = -0.325f	;
		}

		if(Screen.width == 1200 || Screen.height == 1200)//ipad 1-3, 4x
		{
			add = -0.325f;
		}

		if(Screen.width == 900 || Screen.height == 900)//n7, nexus7 v1
		{
			add = -0.325f;
		}	

		if(Screen.width == 800 || Screen.height == 800)//dell venue tablets
		{
			add = -0.325f;
		}	

		if((Screen.width == 480 && Screen.height == 800) || (Screen.width == 768 && Screen.height == 1280) || (Screen.width == 800 && Screen.height == 480) || (Screen.width == 1280 && Screen.height == 768))
		{
			add = -0.2f;
		}

		if(Screen.width == 600 || Screen.height == 600)//ipad mini
		{
			add = -0.125f;
		}	

		// The pair is mirrored around x = 0. With add = -0.325, Left sits at -2.70839 and Right at
		// 2.70839.
		flashingObjects.Find("Left").localPosition = new Vector3(flashingObjectX + add, 0f, 0f);
		flashingObjects.Find("Right").localPosition = new Vector3(-flashingObjectX - add, 0f, 0f);

		leftBlocker.transform.position = new Vector3(blockerX + add, -16.26236f, -3.373901f);
		rightBlocker.transform.position = new Vector3(-blockerX - add, -16.26236f, -3.373901f);

		// The rest points are captured after placement, and SetMagnetActive and ShookPhone move
		// the blockers relative to them.
		leftBlockerStartPos = leftBlocker.transform.position;
		rightBlockerStartPos = rightBlocker.transform.position;

		StartCoroutine(WaitToCheckFrameRate());
	}
	
	void Update()
	{
		if(!SaveController.Instance.getGamePaused())
		{
			if(Mathf.Abs(Input.gyro.rotationRateUnbiased.z) >= 0.5f && !didUpdate)
			{
				currentGyroPos -= Input.gyro.rotationRateUnbiased.z;
				
				// Clamps the tilt to [-7, 7].
				currentGyroPos = Mathf.Max(currentGyroPos, -7);
				currentGyroPos = Mathf.Min(currentGyroPos, 7);
				
				// Kills the running tween before starting a new one so rotations don't stack. Each
				// new tween eases elastically over 3 seconds, with the top blocker offset from its
				// 270 base.
				topBlocker.transform.DOKill();
				topBlocker.transform.DOLocalRotate(new Vector3(0, 0, 270 + currentGyroPos), 3, true).SetEase(Ease.InElastic);
				
				waves.transform.DOKill();
				waves.transform.DOLocalRotate(new Vector3(0, 0, currentGyroPos), 3, true).SetEase(Ease.InElastic);

				if(sky != null)
				{
					sky.transform.DOKill();
					sky.transform.DOLocalRotate(new Vector3(0, 0, currentGyroPos), 3, true).SetEase(Ease.InElastic);
				}
				
				didUpdate = true;
			}
			else
			{
				didUpdate = false;
			}
		}
	}

	private IEnumerator WaitToCheckFrameRate()
	{
		yield return new WaitForSeconds(1);

		frameRateChecker = true;
	}
	
	/// <summary>
	/// Moves the tilt by gyroMover each second and restarts itself, bouncing between the limits.
	/// From 0 with step 0.5, it reaches 7 after 14 steps and then heads back. The loop stops on a
	/// call made while the game is paused.
	/// </summary>
	private IEnumerator WaveTest()
	{
		if(!SaveController.Instance.getGamePaused())
		{
			currentGyroPos += gyroMover;
			
			if(currentGyroPos >= 7 || currentGyroPos <= -7)
			{
				gyroMover *= -1;
			}
			
			yield return new WaitForSeconds(1.0f);
			
			topBlocker.transform.DOKill();
			topBlocker.transform.DOLocalRotate(new Vector3(0, 0, 270 + currentGyroPos), 3, true).SetEase(Ease.InElastic);
			
			waves.transform.DOKill();
			waves.transform.DOLocalRotate(new Vector3(0, 0, currentGyroPos), 3, true).SetEase(Ease.InElastic);
			
			if(sky != null)
			{
				sky.transform.DOKill();
				sky.transform.DOLocalRotate(new Vector3(0, 0, currentGyroPos), 3, true).SetEase(Ease.InElastic);
			}
			
			StartCoroutine(WaveTest());
		}
	}

	/// <summary>
	/// Shows or hides the bottom blocker. On activation, the side blockers push 1 unit outward over
	/// 0.5 s and yoyo back.
	/// </summary>
	public void SetMagnetActive(bool b, float time = 0)
	{

		bottomBlocker.SetActive(b);
		
		if(b)
		{
			leftBlocker.transform.DOMove(leftBlockerStartPos + new Vector3(-1.0f, 0, 0), 0.5f, false).SetLoops(2, LoopType.Yoyo);
			rightBlocker.transform.DOMove(rightBlockerStartPos + new Vector3(1.0f, 0, 0), 0.5f, false).SetLoops(2, LoopType.Yoyo);
		}
	}
	
	/// <summary>
	/// Drops the sky reference after killing its tweens, so Update stops rotating it.
	/// </summary>
	public void Reset()
	{
		if(sky != null)
		{
			sky.transform.DOKill();

			sky = null;
		}
		StopFlash();
	}

	
	/// <summary>
	/// Resets the tilt to 0 and snaps every rotated object to its base angle, so the next gyro
	/// update starts from level.
	/// </summary>
	public void SetSky(Transform s)
	{
		sky = s;
		
		currentGyroPos = 0;
		
		topBlocker.transform.DOKill();
		topBlocker.transform.localEulerAngles = new Vector3(0, 0, 270);
		
		waves.transform.DOKill();
		waves.transform.localEulerAngles = new Vector3(0, 0, 0);
		
		if(sky != null)
		{
			sky.transform.DOKill();
			sky.transform.localEulerAngles = new Vector3(0, 0, 0);
		}
	}

	public void Init()
	{
		if(Instance == null)
		{
			Instance = this;
		}
	}

	/// <summary>
	/// The isFlashing guard prevents a second set of endless tweens from overwriting the stored
	/// ones. Each child fades to opaque white and back every 0.5 s.
	/// </summary>
	public void StartFlash()
	{
		if(!isFlashing)
		{
			isFlashing = true;

			for(int a = 0; a < flashingObjects.childCount; a++)
			{
				SpriteRenderer s = flashingObjects.GetChild(a).GetComponent<SpriteRenderer>();

				flashTweens[a] = DOTween.To(() => s.color, x => s.color = x, new Color(1, 1, 1, 1), 0.5f).SetLoops(-1, LoopType.Yoyo);
			}
		}
	}
	
	/// <summary>
	/// Runs even when not flashing, and hides each child by making it transparent white.
	/// </summary>
	public void StopFlash()
	{
		isFlashing = false;
		
		SpriteRenderer s;
			
		for(int a = 0; a < flashingObjects.childCount; a++)
		{
			s = flashingObjects.GetChild(a).GetComponent<SpriteRenderer>();

			flashTweens[a].Kill();
			flashTweens[a] = null;

			s.color = new Color(1, 1, 1, 0);
		}
	}

	public bool getFlash()
	{
		return isFlashing;
	}
	
	/// <summary>
	/// Snaps the blockers 1 unit outward and tweens them back over 1 s. isShaking stays true until
	/// the right blocker's tween completes.
	/// </summary>
	public void ShookPhone()
	{
		if(!SaveController.Instance.getGamePaused())
		{
			isShaking = true;

			leftBlocker.transform.DOKill();
			rightBlocker.transform.DOKill();

			leftBlocker.transform.position = leftBlockerStartPos + new Vector3(-1.0f, 0, 0);
			rightBlocker.transform.position = rightBlockerStartPos + new Vector3(1.0f, 0, 0);
			
			leftBlocker.transform.DOMove(leftBlockerStartPos, 1.0f, false);
			rightBlocker.transform.DOMove(rightBlockerStartPos, 1.0f, false).OnComplete(delegate
			{
				isShaking = false;
			});
		}
	}

	public bool GetShaking()
	{
		return isShaking;
	}
}
