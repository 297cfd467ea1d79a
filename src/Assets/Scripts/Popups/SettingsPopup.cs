/*
 * Shows a settings popup with localized headers, music and sound-effect volume sliders, and a
 * close button. Slider changes go straight to AudioController category volumes and are kept in two
 * fields. Closing, by button or Escape, saves those fields through SaveController, plays the
 * ease-out animation, then reports the popup closed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;


public class SettingsPopup : MonoBehaviour 
{
    #region Inspector Properties
    [SerializeField]
    private SpriteText Header;

    [SerializeField]
    private SpriteText MusicTitle;

    [SerializeField]
    private SpriteText SFXTitle;

    [SerializeField]
    private UIButton3D CloseButton;

    [SerializeField]
    private UISlider MusicSlider;

    [SerializeField]
    private UISlider SFXSlider;
    #endregion

    #region Private Properties
    private Vector3 CloseButtonScale;

    /// <summary>
    /// buttonLocked blocks further close input from the first close request until the close
    /// coroutine finishes. buttonPressed makes a release or tap count only after a press.
    /// </summary>
    private bool buttonLocked = false, buttonPressed = false;

    /// <summary>
    /// Updated only by the slider delegates, and saved as they stand when the popup closes.
    /// </summary>
    private float musicLevel, sfxLevel;
    #endregion

    // Use this for initialization
    void Start() 
    {
        Header.Text = SaveController.Instance.GetText("settings_header");
        MusicTitle.Text = SaveController.Instance.GetText("settings_music_header");
        SFXTitle.Text = SaveController.Instance.GetText("settings_sfx_header");

        CloseButton.AddInputDelegate(CloseDelegate);
        MusicSlider.AddValueChangedDelegate(MusicDelegate);
        SFXSlider.AddValueChangedDelegate(SFXDelegate);

        // The scale is kept to restore after the 80% press shrink. The collider is grown by 1.5
        // times, which enlarges the touch area without changing the visual size.
        CloseButtonScale = CloseButton.transform.localScale;
        ((BoxCollider)CloseButton.collider).size = ((BoxCollider)CloseButton.collider).size * 1.5f;

        // Sliders start at the saved volume levels.
        MusicSlider.Value = SaveController.Instance.GetMusicLevel();
        SFXSlider.Value = SaveController.Instance.GetSFXLevel();
    }

    /// <summary>
    /// Refreshes only the localized texts, for example after the language changes. Delegates and
    /// sliders set up in Start are left alone.
    /// </summary>
    public void Init()
    {
        Header.Text = SaveController.Instance.GetText("settings_header");
        MusicTitle.Text = SaveController.Instance.GetText("settings_music_header");
        SFXTitle.Text = SaveController.Instance.GetText("settings_sfx_header");
    }

    void Update()
    {
        // Escape starts the same close flow as the button. The lock stops repeated presses from
        // starting it twice.
        if (!buttonLocked && Input.GetKeyDown(KeyCode.Escape))
        {
            buttonLocked = true;
            StartCoroutine(HandleCloseClicked());
        }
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
    /// Saves first, then clears easeIn and waits 0.15 s so the ease-out animation can play before
    /// the popup is reported closed. The lock is released last.
    /// </summary>
    private IEnumerator HandleCloseClicked()
    {
        yield return new WaitForSeconds(0.001f);

        SaveController.Instance.SaveSettings(musicLevel, sfxLevel);

        GetComponent<Animator>().SetBool("easeIn", false);
        yield return new WaitForSeconds(0.15f);
        ScreenManager.Instance.PopupClosed();
        buttonLocked = false;
    }

    private void MusicDelegate(IUIObject obj)
    {
        musicLevel = MusicSlider.Value;
        AudioController.SetCategoryVolume("Music", musicLevel);
    }

    private void SFXDelegate(IUIObject obj)
    {
        sfxLevel = SFXSlider.Value;
        AudioController.SetCategoryVolume("SFX", sfxLevel);
    }
    #endregion
}
