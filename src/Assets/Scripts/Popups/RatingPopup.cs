/*
 * Runs a rating popup with three panels: a row of rating buttons, a store-rating prompt and a
 * feedback form with message and email fields. A rating tap records the rating from the button's
 * GameObject name, then switches to the store prompt or to the feedback form depending on which
 * button was hit. Each button handler shrinks its button on press and restores it on release or
 * tap, then starts a coroutine that does the actual work. Every exit path (Sure, No Thanks, Send,
 * Cancel, Escape) hands the rating, feedback, store flag and email to
 * SaveController.StartSendRatingData, except Cancel in feedback-only mode. Update polls any open
 * touch keyboard and mirrors its text into the labels that Send and Cancel later read.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;


public class RatingPopup : MonoBehaviour 
{
    #region Inspector Properties
    [SerializeField]
    private GameObject RateMenu;

    /// <summary>
    /// Each button's GameObject name must be an integer string, because it is parsed as the rating.
    /// Buttons at index 0 and 1 lead to the store prompt, and all others lead to the feedback form.
    /// </summary>
    [SerializeField]
    private List<UIButton3D> RatingButtons;

    [SerializeField]
    private GameObject StoreRateMenu;

    [SerializeField]
    private UIButton3D SureButton;

    [SerializeField]
    private UIButton3D NoThanksButton;

    [SerializeField]
    private GameObject BadRateMenu;

    [SerializeField]
    private UIButton3D SendButton;

    [SerializeField]
    private UIButton3D CancelButton;

    [SerializeField]
    private UIButton3D TextField;

    [SerializeField]
    private UIButton3D EmailField;

    [SerializeField]
    private SpriteText MessageText;

    [SerializeField]
    private SpriteText EmailText;
    #endregion

    #region Private Vars
    /// <summary>
    /// Taken from the first rating button only and reused for every rating button, so all of them
    /// are restored to this one scale. A pressed button is shown at 80% of it.
    /// </summary>
    private Vector3 RatingButtonScale;

    private Vector3 SureButtonScale;

    private Vector3 NoThanksButtonScale;

    private Vector3 SendButtonScale;

    private Vector3 CancelButtonScale;

    /// <summary>
    /// Non-null only while the message keyboard is open. Update polls it each frame and clears it
    /// once it is done or canceled.
    /// </summary>
    private TouchScreenKeyboard keyboard;

    private TouchScreenKeyboard emailKeyboard;

    /// <summary>
    /// Stays 0 until a rating button is released. Every send path passes it on as is.
    /// </summary>
    private int rating;

    /// <summary>
    /// Only the Sure path sets this to true. The other paths send its current value.
    /// </summary>
    private bool storeRate = false;

    /// <summary>
    /// One flag shared by all rating buttons. A release or tap acts only after a press on any of
    /// them.
    /// </summary>
    private bool buttonPressed;

    private string feedback = string.Empty;

    private string email = string.Empty;

    /// <summary>
    /// Set by Init. When true, the popup opens directly on the feedback form, and Cancel closes
    /// without sending.
    /// </summary>
    private bool showFeedback = false;

    private bool isTyping = false;
    #endregion

    // Use this for initialization
	void Start () 
    {
        // Requires RatingButtons to hold at least one entry, or indexing element 0 throws.
        RatingButtonScale = RatingButtons[0].transform.localScale;

        for (int i = 0; i < RatingButtons.Count; i++)
        {
            if (i < 2)
            {
                RatingButtons[i].AddInputDelegate(GoodRatingDelegate);
            }
            else
            {
                RatingButtons[i].AddInputDelegate(BadRatingDelegate);
            }
        }

        SureButtonScale = SureButton.transform.localScale;

        NoThanksButtonScale = NoThanksButton.transform.localScale;

        SureButton.AddInputDelegate(SureDelegate);

        NoThanksButton.AddInputDelegate(NoThanksDelegate);

        SendButtonScale = SendButton.transform.localScale;

        CancelButtonScale = CancelButton.transform.localScale;

        SendButton.AddInputDelegate(SendDelegate);

        CancelButton.AddInputDelegate(CancelDelegate);

        TextField.AddInputDelegate(TextFieldDelegate);

        EmailField.AddInputDelegate(EmailFieldDelegate);

        MessageText.Text = string.Empty;

        // Repeats Init's panel choice so that the popup shows a valid panel even if Init was never
        // called. If Init ran first, its showFeedback value decides the panel here.
        if (!showFeedback)
        {
            BadRateMenu.SetActive(false);
            if (!SaveController.Instance.IsStoreRate())
            {
                StoreRateMenu.SetActive(false);
                RateMenu.SetActive(true);
            }
            else
            {
                RateMenu.SetActive(false);
                StoreRateMenu.SetActive(true);
            }
        }
        else
        {
            BadRateMenu.SetActive(true);
            RateMenu.SetActive(false);
            StoreRateMenu.SetActive(false);
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        // Escape takes the same path as the Send button: it sends the current data and closes the
        // popup.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            StartCoroutine(HandleSendClicked());
        }

        if (keyboard != null)
        {
            // Caps the message at 217 characters every frame, writing the cut text back into the
            // keyboard. MessageText then holds only text within that limit.
            if (keyboard.text.Length > 217)
            {
                keyboard.text = keyboard.text.Substring(0, 217);
            }
            MessageText.Text = keyboard.text;

            // Dropping the reference stops the polling. The typed text remains in MessageText,
            // which Send and Cancel read.
            if (keyboard.done || keyboard.wasCanceled)
            {
                keyboard = null;
            }
        }

        if (emailKeyboard != null)
        {
            // Same as the message field, with a 45-character cap on the email.
            if (emailKeyboard.text.Length > 45)
            {
                emailKeyboard.text = emailKeyboard.text.Substring(0, 45);
            }
            EmailText.Text = emailKeyboard.text;

            if (emailKeyboard.done || emailKeyboard.wasCanceled)
            {
                emailKeyboard = null;
            }
        }
	}

    #region Private Functions
    /// <summary>
    /// Handles rating buttons 0 and 1. A press shrinks the touched button and plays a click. A
    /// later release or tap records the rating and moves to the store prompt.
    /// </summary>
    private void GoodRatingDelegate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                buttonPressed = true;
                ptr.targetObj.transform.localScale = RatingButtonScale * 0.8f;
                AudioController.Play("sfx_general_button");
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
                if (buttonPressed)
                {
                    buttonPressed = false;
                    // The rating comes from the touched object's name. For example, a button named
                    // "2" gives rating = 2. A non-numeric name makes int.Parse throw a
                    // FormatException.
                    rating = int.Parse(ptr.targetObj.transform.name);
                    ptr.targetObj.transform.localScale = RatingButtonScale;
                    StartCoroutine(HandleGoodRatingClicked());
                }
                break;
        }
    }

    private IEnumerator HandleGoodRatingClicked()
    {
        // Even a tiny WaitForSeconds resumes on a later frame, so the panel swap happens after the
        // current input callback has returned.
        yield return new WaitForSeconds(0.001f);
        RateMenu.SetActive(false);
        StoreRateMenu.SetActive(true);
    }

    /// <summary>
    /// Same flow as GoodRatingDelegate, but used for buttons at index 2 and above, and it leads to
    /// the feedback form.
    /// </summary>
    private void BadRatingDelegate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                buttonPressed = true;
                ptr.targetObj.transform.localScale = RatingButtonScale * 0.8f;
                AudioController.Play("sfx_general_button");
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
                if (buttonPressed)
                {
                    buttonPressed = false;
                    rating = int.Parse(ptr.targetObj.transform.name);
                    ptr.targetObj.transform.localScale = RatingButtonScale;
                    StartCoroutine(HandleBadRatingClicked());
                }
                break;
        }
    }

    private IEnumerator HandleBadRatingClicked()
    {
        yield return new WaitForSeconds(0.001f);
        RateMenu.SetActive(false);
        BadRateMenu.SetActive(true);
    }

    /// <summary>
    /// Unlike the rating buttons, this handler has no press guard: any release or tap restores the
    /// scale and starts the Sure flow.
    /// </summary>
    private void SureDelegate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                SureButton.transform.localScale = SureButtonScale * 0.8f;
                AudioController.Play("sfx_general_button");
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
                SureButton.transform.localScale = SureButtonScale;
                StartCoroutine(HandleSureClicked());
                break;
        }
    }

    /// <summary>
    /// Marks the rating as a store rating before sending, so storeRate goes out as true. The popup
    /// is then hidden and an external page is opened.
    /// </summary>
    private IEnumerator HandleSureClicked()
    {
        yield return new WaitForSeconds(0.001f);
        storeRate = true;
        SaveController.Instance.StartSendRatingData(rating, feedback, storeRate, email);
        this.gameObject.SetActive(false);
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.poolgame");
    }

    private void NoThanksDelegate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                NoThanksButton.transform.localScale = NoThanksButtonScale * 0.8f;
                AudioController.Play("sfx_general_button");
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
                NoThanksButton.transform.localScale = NoThanksButtonScale;
                StartCoroutine(HandleNoThanksClicked());
                break;
        }
    }

    /// <summary>
    /// Sends the stored values without touching storeRate. Feedback and email keep whatever an
    /// earlier Send or Cancel stored, which is initially empty.
    /// </summary>
    private IEnumerator HandleNoThanksClicked()
    {
        yield return new WaitForSeconds(0.001f);
        SaveController.Instance.StartSendRatingData(rating, feedback, storeRate, email);
        this.gameObject.SetActive(false);
    }


    private void SendDelegate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                SendButton.transform.localScale = SendButtonScale * 0.8f;
                AudioController.Play("sfx_general_button");
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
                SendButton.transform.localScale = SendButtonScale;
                StartCoroutine(HandleSendClicked());
                break;
        }
    }

    /// <summary>
    /// Reads the feedback from MessageText. The email is taken only when EmailText no longer shows
    /// its placeholder, so an untouched field leaves the stored email unchanged (empty by default).
    /// Also resets showFeedback for the next opening.
    /// </summary>
    private IEnumerator HandleSendClicked()
    {
        yield return new WaitForSeconds(0.001f);
        feedback = MessageText.Text;
        if (EmailText.Text != "Email Address (optional)")
        {
            email = EmailText.Text;
        }
        SaveController.Instance.StartSendRatingData(rating, feedback, storeRate, email);
        showFeedback = false;
        ScreenManager.Instance.PopupClosed();
    }

    private void CancelDelegate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                CancelButton.transform.localScale = CancelButtonScale * 0.8f;
                AudioController.Play("sfx_general_button");
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
                CancelButton.transform.localScale = CancelButtonScale;
                StartCoroutine(HandleCancelClicked());
                break;
        }
    }

    /// <summary>
    /// Collects the text the same way as Send, but sends only when the popup was not opened in
    /// feedback-only mode.
    /// </summary>
    private IEnumerator HandleCancelClicked()
    {
        yield return new WaitForSeconds(0.001f);
        feedback = MessageText.Text;
        if (EmailText.Text != "Email Address (optional)")
        {
            email = EmailText.Text;
        }
        if (!showFeedback)
        {
            SaveController.Instance.StartSendRatingData(rating, feedback, storeRate, email);
        }
        showFeedback = false;
        ScreenManager.Instance.PopupClosed();
    }

    /// <summary>
    /// Only release and tap events open the keyboard. Press events are ignored, so this field has
    /// no pressed scaling.
    /// </summary>
    private void TextFieldDelegate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
                HandleTextFieldClicked();
                break;
        }
    }

    private void EmailFieldDelegate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
                HandleEmailFieldClicked();
                break;
        }
    }

    /// <summary>
    /// Opens the keyboard pre-filled with the current message, so editing continues from the
    /// existing text.
    /// </summary>
    private void HandleTextFieldClicked()
    {
        keyboard = TouchScreenKeyboard.Open(MessageText.Text, TouchScreenKeyboardType.Default);
    }

    /// <summary>
    /// On first use, the placeholder is cleared and the text turned black, so the keyboard starts
    /// empty. Later taps reopen it with the email typed so far.
    /// </summary>
    private void HandleEmailFieldClicked()
    {
        if (EmailText.Text == "Email Address (optional)")        
        {
            EmailText.Text = string.Empty;
            EmailText.SetColor(new Color(0f, 0f, 0f));
        }
        emailKeyboard = TouchScreenKeyboard.Open(EmailText.Text, TouchScreenKeyboardType.EmailAddress);
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Prepares the popup for another showing. feedback = true opens the feedback form directly.
    /// Otherwise, the rating panel is shown, or the store prompt if SaveController already reports
    /// a store rating. Only MessageText is cleared; EmailText, rating and the stored email carry
    /// over.
    /// </summary>
    public void Init(bool feedback = false)
    {
        showFeedback = feedback;
        if (showFeedback)
        {
            BadRateMenu.SetActive(true);
            RateMenu.SetActive(false);
            StoreRateMenu.SetActive(false);
        }
        else
        {
            BadRateMenu.SetActive(false);
            // When IsStoreRate reports true, the rating step is skipped and the store prompt is
            // shown at once.
            if (!SaveController.Instance.IsStoreRate())
            {
                StoreRateMenu.SetActive(false);
                RateMenu.SetActive(true);
            }
            else
            {
                RateMenu.SetActive(false);
                StoreRateMenu.SetActive(true);
            }
        }

        MessageText.Text = string.Empty;
    }
    #endregion
}
