/*
 * Plays a numbered intro sequence in a window, with skip, sound and music toggles. ShowIntro
 * returns at once if ShowIntroEnabled is false. Otherwise it records the number, starts the child
 * named "Intro" plus that number, switches the music and opens the window. Show saves the current
 * monster-move mode and disables all movement, and Hide restores it, so the two must be paired.
 * Show also loads the battlefield, level-choice, backpack and map windows if they are not yet
 * instantiated. HideIntro fires the tutorial trigger and reports the finished intro to the window
 * manager.
 */
using UnityEngine;
using Holoville.HOTween;

public class IntroWindow : WindowScriptCore<IntroWindow>
{
    /// <summary>
    /// When this is false, ShowIntro returns without starting an intro or opening the window.
    /// </summary>
    public bool ShowIntroEnabled = true;    
    
    private GameObject _SkipButton;
    /// <summary>
    /// Child objects are found by name on first access and then cached, so the prefab must contain
    /// these exact paths.
    /// </summary>
    private GameObject SkipButton
    {
        get
        {
            if (_SkipButton == null)
            {
                _SkipButton = transform.Find("SkipButton").gameObject;
            }

            return _SkipButton;
        }
    }

    private GameObject _soundButton;
    GameObject soundButton
    {
        get
        {            
            return _soundButton ?? (_soundButton = transform.Find("SoundButton").gameObject);
        }
    }

    private UISprite _soundButtonCross;
    UISprite soundButtonCross
    {
        get
        {                                                                                                                            
            return _soundButtonCross ?? (_soundButtonCross = transform.Find("SoundButton/Cross").GetComponent<UISprite>());
        }
    }

    private GameObject _musicButton;
    GameObject musicButton
    {
        get
        {
            return _musicButton ?? (_musicButton = transform.Find("MusicButton").gameObject);
        }
    }

    private UISprite _musicButtonCross;
    UISprite musicButtonCross
    {
        get
        {
            return _musicButtonCross ?? (_musicButtonCross = transform.Find("MusicButton/Cross").GetComponent<UISprite>());
        }
    }

    /// <summary>
    /// Set by ShowIntro so that skipping finishes the same intro that was started.
    /// </summary>
    private int curNum;

    private void onCloseClicked()
    {
        transform.Find("Intro" + curNum).GetComponent<IntroScript>().FinishIntro();
        // Kills any HOTween tweens whose target is this window's transform, after the intro has
        // been told to finish.
        HOTween.Kill(transform);
    }

    void Start()
    {

        ButtonEventListener.AddFunctionToButton(SkipButton, onCloseClicked);
        ButtonEventListener.AddFunctionToButton(soundButton, OnSoundButton);
        ButtonEventListener.AddFunctionToButton(musicButton, OnMusicButton);
        InitButtons();
    }

    /// <summary>
    /// With the default num of 1, the child "Intro1" is started.
    /// </summary>
    public static void ShowIntro(int num = 1)
    {
        if (!instance.ShowIntroEnabled)
        {
            return;
        }

        instance.curNum = num;

        instance.transform.Find("Intro" + num).GetComponent<IntroScript>().StartIntro();
        SoundManager.ChangeTweenMusic("mus_start");
        WindowManager.ShowWindow(NAME);
    }

    public static void HideIntro()
    {
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.INTRO_WINDOW_HIDED);
        WindowManager.RecieveIntroFinished();
    }

    public override void Resize()
    {
        // Only x changes: the skip button is kept 56 units left of the right screen edge, and y
        // and z stay as they were.
        SkipButton.transform.position = new Vector3(Initializer.instance.RightScreenPos() - 56f, 
		SkipButton.transform.position.y, 
		SkipButton.transform.position.z);
        base.Resize();
    }

    /// <summary>
    /// Captured in Show and restored in Hide. A second Show before Hide would overwrite it with
    /// DISABLE_ALL_MODE.
    /// </summary>
    private MoveMonstersController.MoveMode prevMode;

    public override void Show()
    {
        base.Show();
        prevMode = MoveMonstersController.currentMode;
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE);

        // Each of these windows is loaded only if it does not exist yet, so a repeated Show loads
        // nothing twice.
        if (!BattlefieldWindow.IsInstantiated())
        {
            BattlefieldWindow.LoadWindow();
        }

        if (!ChooseLevelWindow.IsInstantiated())
        {
            ChooseLevelWindow.LoadWindow();
        }

        if (!BackPackWindow.IsInstantiated())
        {
            BackPackWindow.LoadWindow();
        }

        if (!MapWindow.IsInstantiated())
        {
            MapWindow.LoadWindow();
        }
    }

    public override void Hide()
    {
        base.Hide();
        MoveMonstersController.SetMoveMode(prevMode);
    }

    private void InitButtons()
    {
        // A cross is shown when its setting is off; for example, Sound false enables the sound
        // cross.
        soundButtonCross.enabled = !UserDataStorage.Sound;
        musicButtonCross.enabled = !UserDataStorage.Music;
    }

    void OnSoundButton()
    {
        // The stored setting is flipped first so that InitButtons reads the new value.
        UserDataStorage.Sound = !UserDataStorage.Sound;
        InitButtons();
    }

    void OnMusicButton()
    {
        UserDataStorage.Music = !UserDataStorage.Music;
        InitButtons();
    }
}
