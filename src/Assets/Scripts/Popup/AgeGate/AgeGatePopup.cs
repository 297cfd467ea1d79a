/*
 * Shows a multiplication question as an age check and reads a two-digit answer from the on-screen
 * number pad or the number keys. Init draws the factors and opens the keyboard, and Update
 * rebuilds the answer each frame and compares it with the product. A right answer plays the
 * closing animation and reports the confirmation to ScreenManager. A wrong one counts a try, and
 * the third wrong try closes the popup without confirming.
 */
using UnityEngine;
using System.Collections;

public class AgeGatePopup : MonoBehaviour
{
	[SerializeField] SpriteText Header;
	[SerializeField] SpriteText Body;
	[SerializeField] SpriteText CurrentQuestion;
	[SerializeField] SpriteText CurrentAnswerText;
	[SerializeField] UIButton3D TextBoxButton;
	[SerializeField] UIButton3D CloseButton;
	
	private Vector3 CloseButtonScale;
	private bool buttonLocked;
	private bool buttonPressed;

	private string currentAnswer;
	private int rand;
	private int rand2;
	private int currentTries;

	private TouchScreenKeyboard keyboard;

	/// <summary>
	/// Set while a wrong answer waits to be replaced, so Update does not judge the same answer
	/// again on every frame; Init clears it.
	/// </summary>
	private bool restartingWrongAnswer;

	void Start()
	{
		CloseButton.AddInputDelegate(CloseDelegate);
		CloseButtonScale = CloseButton.transform.localScale;
		((BoxCollider)CloseButton.collider).size *= 1.5f;

		TextBoxButton.AddInputDelegate(HandleTextBoxClicked);

		// Hides the text field shown above the on-screen keyboard.
		TouchScreenKeyboard.hideInput = true;
	}
	
	void Update()
	{
		if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
		{
			buttonLocked = true;
			StartCoroutine(HandleCloseClicked());
		}

		if (!restartingWrongAnswer && !buttonLocked)
		{
			// Adding an int to a string appends its digit, so pressing 4 and then 2 gives "42".
			if (Input.GetKeyDown(KeyCode.Alpha1)) currentAnswer += 1;
			if (Input.GetKeyDown(KeyCode.Alpha2)) currentAnswer += 2;
			if (Input.GetKeyDown(KeyCode.Alpha3)) currentAnswer += 3;
			if (Input.GetKeyDown(KeyCode.Alpha4)) currentAnswer += 4;
			if (Input.GetKeyDown(KeyCode.Alpha5)) currentAnswer += 5;
			if (Input.GetKeyDown(KeyCode.Alpha6)) currentAnswer += 6;
			if (Input.GetKeyDown(KeyCode.Alpha7)) currentAnswer += 7;
			if (Input.GetKeyDown(KeyCode.Alpha8)) currentAnswer += 8;
			if (Input.GetKeyDown(KeyCode.Alpha9)) currentAnswer += 9;
			if (Input.GetKeyDown(KeyCode.Alpha0)) currentAnswer += 0;
			
			if (keyboard.active)
			{
				// Keeps only the first two typed characters, since every answer has two digits.
				if (keyboard.text.Length > 1)
				{
					keyboard.text = keyboard.text[0] + "" + keyboard.text[1];
				}
				currentAnswer = keyboard.text;
			}
			
			CurrentAnswerText.Text = currentAnswer;

			// The answer is checked from its first digit, but a wrong answer only counts once it
			// has two digits. One digit can never match, because every product is at least 10.
			if (currentAnswer.Length > 0)
			{
				if (System.Convert.ToInt32(currentAnswer) == rand * rand2)
				{
					buttonLocked = true;
					StartCoroutine(HandleConfirmedAnswer());
				}
				else if (currentAnswer.Length >= 2)
				{
					currentTries++;
					restartingWrongAnswer = true;
					StartCoroutine(HandleWrongAnswer());
				}
			}
		}
	}

	public void Init()
	{
		keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.NumberPad);
		restartingWrongAnswer = false;

		Header.Text = SaveController.Instance.GetText("age_gate_header");
		Body.Text = SaveController.Instance.GetText("age_gate_body");
		
		currentAnswer = "";
		CurrentAnswerText.Text = currentAnswer;

		// rand is 4 to 9. With rand 4, rand2 is 3 to 9; otherwise it is 2 to 9. The smallest
		// products are 4 x 3 = 12 and 5 x 2 = 10, and the largest is 9 x 9 = 81, so every answer
		// has two digits.
		rand = Random.Range(0, 6) + 4;
		if (rand != 4)
		{
			rand2 = Random.Range(0, 8) + 2;
		}
		else
		{
			rand2 = Random.Range(0, 7) + 3;
		}
		// rand2 is shown first; with rand2 7 and rand 5 the question reads "7 x 5 = ?" and the
		// answer is 35.
		CurrentQuestion.Text = rand2 + " x " + rand + " = ?";
	}

	void HandleTextBoxClicked(ref POINTER_INFO ptr)
	{
		// Both press and release reopen the number pad if it was dismissed.
		switch (ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.PRESS:
			if (!keyboard.active)
			{
				keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.NumberPad);
			}
			break;
		case POINTER_INFO.INPUT_EVENT.RELEASE:
		case POINTER_INFO.INPUT_EVENT.TAP:
			if (!keyboard.active)
			{
				keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.NumberPad);
			}
			break;
		}
	}
	
	void CloseDelegate(ref POINTER_INFO ptr)
	{
		if (!buttonLocked)
		{
			switch (ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				CloseButton.transform.localScale = CloseButtonScale * 0.8f;
				buttonPressed = true;
				AudioController.Play("sfx_close_button");
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (buttonPressed) 
				{ 
					buttonPressed = false; 
					buttonLocked = true;
					CloseButton.transform.localScale = CloseButtonScale;
					StartCoroutine(HandleCloseClicked());
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Clears the answer, the try count and the keyboard, sets easeIn false to play the closing
	/// animation, and after 0.15 seconds tells ScreenManager the popup closed.
	/// </summary>
	IEnumerator HandleCloseClicked()
	{
		yield return new WaitForSeconds(0.1f);
		currentAnswer = "";
		CurrentAnswerText.Text = currentAnswer;
		currentTries = 0;
		keyboard.text = "";
		keyboard.active = false;

		GetComponent<Animator>().SetBool("easeIn", false);
		
		yield return new WaitForSeconds(0.15f);
		ScreenManager.Instance.PopupClosed();
		
		buttonLocked = false;
	}

	IEnumerator HandleWrongAnswer()
	{
		yield return new WaitForSeconds(0.5f);
		// Tries 1 and 2 get a fresh question. The third closes the popup, which also resets the
		// count.
		if (currentTries < 3)
		{
			Init();
		}
		else
		{
			buttonLocked = true;
			StartCoroutine(HandleCloseClicked());
		}
	}

	IEnumerator HandleConfirmedAnswer()
	{
		yield return new WaitForSeconds(0.1f);
		currentAnswer = "";
		CurrentAnswerText.Text = currentAnswer;
		currentTries = 0;
		keyboard.text = "";
		keyboard.active = false;
		
		GetComponent<Animator>().SetBool("easeIn", false);
		
		yield return new WaitForSeconds(0.15f);
		// The confirmation is reported before the popup closes.
		ScreenManager.Instance.ConfirmAgeGatePopup();
		ScreenManager.Instance.PopupClosed();
		
		buttonLocked = false;
	}
}
