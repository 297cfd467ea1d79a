/*
 * Shows a popup for the newest unlock reported by SaveController: its type, name, picture,
 * description and cost. Init fills these from GetUnlockInfo fields and sends a "featureUnlocked"
 * analytics event through the DeltaDNA SDK. Close (button or Escape) resets the current new
 * unlock, plays the ease-out animation and reports the popup closed. Shop opens the player or
 * environment screen that matches the unlock type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DeltaDNA;

public class UnlockAvailablePopup : MonoBehaviour 
{
    #region Inspector Properties
    [SerializeField]
    private SpriteText Header;

    [SerializeField]
    private SpriteText ButtonText;

    [SerializeField]
    private SpriteText ObjectName;

    [SerializeField]
    private SpriteText ObjectType;

    [SerializeField]
    private SpriteRenderer ObjectPicture;

    [SerializeField]
    private SpriteText ObjectCost;

    [SerializeField]
    private SpriteText ObjectDescription;

    [SerializeField]
    private UIButton3D CloseButton;

    [SerializeField]
    private UIButton3D ShopButton;
    #endregion

    #region private Properties
    private Vector3 CloseButtonScale;
    private Vector3 ShopButtonScale;

    /// <summary>
    /// buttonLocked is shared by Close, Shop and Escape, so only one of them runs until its
    /// coroutine ends. buttonPressed requires a press before a release or tap counts.
    /// </summary>
    private bool buttonLocked = false, buttonPressed = false;

    private int ObjectId;
    /// <summary>
    /// featureName and featureType hold the values used in the analytics event sent by Init.
    /// </summary>
    private string featureName = string.Empty;
    private string featureType = string.Empty;
    #endregion

    /// <summary>
    /// Both button colliders are grown by 1.5 times to enlarge their touch areas. The saved scales
    /// are used to undo the 80% press shrink.
    /// </summary>
    void Start()
    {
        CloseButton.AddInputDelegate(CloseDelegate);
        CloseButtonScale = CloseButton.transform.localScale;
        ((BoxCollider)CloseButton.collider).size = ((BoxCollider)CloseButton.collider).size * 1.5f;

        ShopButton.AddInputDelegate(ShopDelegate);
        ShopButtonScale = ShopButton.transform.localScale;
        ((BoxCollider)ShopButton.collider).size = ((BoxCollider)ShopButton.collider).size * 1.5f;
    }

    void Update()
    {
        if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
        {
            buttonLocked = true;
            StartCoroutine(HandleCloseClicked());
        }
    }

    /// <summary>
    /// Must run before the popup is shown. HandleShopClicked decides its target from the ObjectType
    /// text set here.
    /// </summary>
    public void Init()
    {
        Header.Text = SaveController.Instance.GetText("unlock_header");
        // Field 0 of the unlock info must be an integer string, or int.Parse throws.
        ObjectId = (int.Parse(SaveController.Instance.GetUnlockInfo(0, SaveController.Instance.GetCurrentNewUnlock())));
        ObjectType.Text = SaveController.Instance.GetUnlockInfo(1, SaveController.Instance.GetCurrentNewUnlock());
        // Field 1 is a type code: "0" becomes the player title and "1" the environment title, each
        // with "!" appended. Any other code stays as raw text, and featureType stays empty.
        if (ObjectType.Text == "0")
        {
            ObjectType.Text = SaveController.Instance.GetText("player_menu_title") + "!";
            featureType = "Power Player";
        }
        if (ObjectType.Text == "1")
        {
            ObjectType.Text = SaveController.Instance.GetText("environment_menu_title") + "!";
            featureType = "Environment";
        }
        featureName = SaveController.Instance.GetUnlockInfo(2, SaveController.Instance.GetCurrentNewUnlock());
        // Field 2 picks the picture, name and description. A name with no matching case leaves
        // these as they were on the last showing.
        switch (SaveController.Instance.GetUnlockInfo(2, SaveController.Instance.GetCurrentNewUnlock()))
        {
            case "Patrick":
                ObjectPicture.sprite = Resources.Load<Sprite>("Choose_PowerPlayer_Patrick");
                ObjectName.Text = SaveController.Instance.GetText("Patrick_menu_name");
                ObjectDescription.Text = SaveController.Instance.GetText("Patrick_info");
                break;
            case "Sandy":
                ObjectPicture.sprite = Resources.Load<Sprite>("Choose_PowerPlayer_Sandy");
                ObjectName.Text = SaveController.Instance.GetText("Sandy_menu_name");
                ObjectDescription.Text = SaveController.Instance.GetText("Sandy_info");
                break;
            case "Plankton":
                ObjectPicture.sprite = Resources.Load<Sprite>("Choose_PowerPlayer_Plankton");
                ObjectName.Text = SaveController.Instance.GetText("Plankton_menu_name");
                ObjectDescription.Text = SaveController.Instance.GetText("Plankton_info");
                break;
            case "Squidward":
                ObjectPicture.sprite = Resources.Load<Sprite>("Choose_PowerPlayer_Squidward");
                ObjectName.Text = SaveController.Instance.GetText("Squidward_menu_name");
                ObjectDescription.Text = SaveController.Instance.GetText("Squidward_info");
                break;
            // Only this case appends "N" to the header and moves and rescales the name label and
            // its parent. The other cases don't change those transforms.
            case "Jellyfish Fields":
                Header.Text = Header.Text + "N";
                ObjectPicture.sprite = Resources.Load<Sprite>("Choose_Place_JellyfishFields");
                ObjectName.Text = SaveController.Instance.GetText("JellyfishFields_menu_name");
                // DOScale with a duration of 0 applies the scale at once instead of animating it.
                ObjectName.transform.DOScale(new Vector3(1.6f, 1.6f, 0.909756f), 0);
                ObjectName.transform.localPosition = new Vector3(0, -4f, 0.09971061f);
                ObjectName.transform.parent.transform.DOScale(new Vector3(0.4f, 0.4f, 1.074142f), 0);
                ObjectName.transform.parent.transform.localPosition = new Vector3(0, 1.75f, -0.207137f);
                ObjectDescription.Text = string.Empty;
                break;
        }
        // Field 3 is shown as the cost text unchanged.
        ObjectCost.Text = SaveController.Instance.GetUnlockInfo(3, SaveController.Instance.GetCurrentNewUnlock());

        int weekly;
        int monthly;
        int allTime;
        // Only the all-time score is used below, as userScore.
        SaveController.Instance.GetHighScores(out weekly, out monthly, out allTime);
        
        // Builds the analytics payload from the feature fields set above plus the player's score,
        // level and patty count. The patty count is sent as userXP.
        EventBuilder _event = new EventBuilder()
            .AddParam("featureName", featureName)
            .AddParam("featureType", featureType)
            .AddParam("userScore", allTime)
            .AddParam("userLevel", SaveController.Instance.GetLevel())
            .AddParam("userXP", SaveController.Instance.GetCurrentPatties());
        SDK.Instance.TriggerEvent("featureUnlocked", _event);
    }

    #region Private Functions
    private void CloseDelegate(ref POINTER_INFO ptr)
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
    /// Clears the current new unlock before the 0.15 s ease-out, so the same unlock will not be
    /// read again.
    /// </summary>
    private IEnumerator HandleCloseClicked()
    {
        yield return new WaitForSeconds(0.001f);
        SaveController.Instance.ResetCurrentNewUnlock();
        GetComponent<Animator>().SetBool("easeIn", false);
        yield return new WaitForSeconds(0.15f);
        ScreenManager.Instance.PopupClosed();
        buttonLocked = false;
    }

    private void ShopDelegate(ref POINTER_INFO ptr)
    {
        if (!buttonLocked)
        {
            switch (ptr.evt)
            {
                case POINTER_INFO.INPUT_EVENT.PRESS:
                    ShopButton.transform.localScale = ShopButtonScale * 0.8f;
                    buttonPressed = true;
                    AudioController.Play("sfx_close_button");
                    break;
                case POINTER_INFO.INPUT_EVENT.RELEASE:
                case POINTER_INFO.INPUT_EVENT.TAP:
                    if (buttonPressed)
                    {
                        buttonPressed = false;
                        buttonLocked = true;
                        ShopButton.transform.localScale = ShopButtonScale;
                        StartCoroutine(HandleShopClicked());
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Chooses the screen by comparing ObjectType with the freshly localized title plus "!". An
    /// unknown type goes to no screen and just closes. Unlike the close path, this does not reset
    /// the current new unlock or play the ease-out animation.
    /// </summary>
    private IEnumerator HandleShopClicked()
    {
        yield return new WaitForSeconds(0.001f);
        if (ObjectType.Text == SaveController.Instance.GetText("player_menu_title")+"!")
        {
            ScreenManager.Instance.GoToScreen("Player");
        }
        if (ObjectType.Text == SaveController.Instance.GetText("environment_menu_title")+"!")
        {
            ScreenManager.Instance.GoToScreen("Environment");
        }
        ScreenManager.Instance.PopupClosed();
        buttonLocked = false;
    }
    #endregion
}
