/*
 * Drives a settings-and-links window: child UI objects are looked up by path on first use and
 * cached, Start wires each button to a handler, and Show refreshes every toggle, label and
 * language display from stored values. The music, sound and push-message toggles and the volume
 * steps write straight to UserDataStorage and then redraw only their own indicators. The language
 * arrows change just a pending chosenLanguage and the visible flag, and the choice is saved and
 * applied in CheckChangeLanguage when onCloseButtonClick runs. The Facebook button logs in or out,
 * and both branches end in a game restart.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using static Common;
public class MoreWindow : WindowScriptCore<MoreWindow>
{
    GameObject _messagesButton;
    /// <summary>
    /// Found on first access and cached. Transform.Find returns null for a missing path, so a
    /// renamed child makes the .gameObject access throw at that point.
    /// </summary>
    GameObject messagesButton {
        get {
            if (_messagesButton == null)
            {
                _messagesButton = this.transform.Find("Settings/Messages").gameObject;
                
            }
            return _messagesButton;
        }
    }

    GameObject _messagesCross;
    /// <summary>
    /// The cross child is the "off" marker for the messages toggle; InitMessagesState shows it when
    /// push messages are disabled.
    /// </summary>
    GameObject messagesCross
    {
        get
        {
            if (_messagesCross == null)
            {
                _messagesCross = this.transform.Find("Settings/Messages/cross").gameObject;
            }
            return _messagesCross;
        }
    }

    GameObject _musicButton;
    GameObject musicButton
    {
        get
        {
            if (_musicButton == null)
            {
                _musicButton = this.transform.Find("Settings/Music").gameObject;
            }
            return _musicButton;
        }
    }

    GameObject _musicCross;
    GameObject musicCross
    {
        get
        {
            if (_musicCross == null)
            {
                _musicCross = this.transform.Find("Settings/Music/cross").gameObject;
            }
            return _musicCross;
        }
    }

    GameObject _soundButton;
    GameObject soundButton
    {
        get
        {
            if (_soundButton == null)
            {
                _soundButton = this.transform.Find("Settings/Sound").gameObject;
            }
            return _soundButton;
        }
    }

    GameObject _soundCross;
    GameObject soundCross
    {
        get
        {
            if (_soundCross == null)
            {
                _soundCross = this.transform.Find("Settings/Sound/cross").gameObject;
            }
            return _soundCross;
        }
    }

    GameObject _SupportButton;
    GameObject SupportButton
    {
        get
        {
            if (_SupportButton == null)
                _SupportButton = transform.Find("MiddleButtonContainer/SupportButton").gameObject;
            return _SupportButton;
        }
    }

    /// <summary>
    /// Unlike most lookups here, this one caches the UIImageButton component; Start registers its
    /// gameObject.
    /// </summary>
    UIImageButton _HelpButton;
    UIImageButton HelpButton
    {
        get
        {
            if (_HelpButton == null)
                _HelpButton = transform.Find("MiddleButtonContainer/HelpButton").GetComponent<UIImageButton>();
            return _HelpButton;
        }
    }
    /// <summary>
    /// These public fields are not looked up by path, so they must be assigned before Start, which
    /// registers click handlers on them.
    /// </summary>
    public GameObject moreSoundButton;
    public GameObject lesSoundButton;

    public GameObject moreMusicButton;
    public GameObject lesMusicButton;

    /// <summary>
    /// These percent labels show the stored volume values and are hidden while the matching toggle
    /// is off.
    /// </summary>
    public UILabel Music_Per_TF;
    public UILabel Sound_Per_TF;

    /// <summary>
    /// Language currently previewed by the arrows. It differs from
    /// Localization.instance.currentLanguage until CheckChangeLanguage applies it.
    /// </summary>
    private Language chosenLanguage;
    public GameObject nextLanguageButton;
    public GameObject prevLanguageButton;
    public UILabel Language_Name_TF;

    public Transform LanguagesContainer;

    Dictionary<Language, GameObject> _LanguagesDict;
    /// <summary>
    /// Maps each included language to the child of LanguagesContainer whose name equals the enum
    /// value's ToString(). The map is rebuilt whenever it is null or empty, so an empty language
    /// list is fetched again on every access. A language repeated in the list makes Dictionary.Add
    /// throw.
    /// </summary>
    Dictionary<Language, GameObject> LanguagesDict
    {
        get
        {
            if (_LanguagesDict == null || _LanguagesDict.Count == 0)
            {
                _LanguagesDict = new Dictionary<Language, GameObject>();
                List<Language> allLanguagesToInclude =
                    Localization.instance.GetLanguagesToInclude();
                foreach (Language l in allLanguagesToInclude)
                {
                    GameObject o = LanguagesContainer.Find(l.ToString()).gameObject;
                    _LanguagesDict.Add(l, o);
                }
            }
            return _LanguagesDict;
        }
    }

    GameObject _restorePurchasesButton;
    GameObject restorePurchasesButton
    {
        get
        {
            if (_restorePurchasesButton == null)
                _restorePurchasesButton = transform.Find("MiddleButtonContainer/RestorePurchasesButton").gameObject;
            return _restorePurchasesButton;
        }
    }

    UILabel _restorePurchasesLabel;
    UILabel restorePurchasesLabel
    {
        get
        {
            if (_restorePurchasesLabel == null)
                _restorePurchasesLabel = restorePurchasesButton.transform.Find("Label").GetComponent<UILabel>();
            return _restorePurchasesLabel;
        }
    }

    /// <summary>
    /// The ?? form checks only the C# reference, so unlike the == null checks above it keeps
    /// returning the cached object even after Unity has destroyed it.
    /// </summary>
    GameObject _refreshWarlordButton;
    GameObject refreshWarlordButton
    {
        get
        {
            return _refreshWarlordButton ?? (_refreshWarlordButton = transform.Find("MiddleButtonContainer/RefreshWarlordButton").gameObject);
        }
    }

    UILabel _refreshButtonLabel;
    UILabel refreshButtonLabel
    {
        get
        {
            return _refreshButtonLabel ?? (_refreshButtonLabel = refreshWarlordButton.transform.Find("Label").GetComponent<UILabel>());
        }
    }

    UIImageButton _EmailContainerBtn;
    UIImageButton EmailContainerBtn
    {
        get
        {
            return _EmailContainerBtn ?? (_EmailContainerBtn = transform.Find("MiddleButtonContainer/EmailContainer/EmailButton").GetComponent<UIImageButton>());
        }
    }

    /// <summary>
    /// The same EmailButton object as EmailContainerBtn; updateEmailContainer turns this collider
    /// off so the button stops taking clicks.
    /// </summary>
    BoxCollider _EmailContainerColide;
    BoxCollider EmailContainerColide
    {
        get
        {
            return _EmailContainerColide ?? (_EmailContainerColide = transform.Find("MiddleButtonContainer/EmailContainer/EmailButton").GetComponent<BoxCollider>());
        }
    }

    UILabel _EmailContainerLabel;
    UILabel EmailContainerLabel
    {
        get
        {
            return _EmailContainerLabel ?? (_EmailContainerLabel = transform.Find("MiddleButtonContainer/EmailContainer/EmailButton/Label").GetComponent<UILabel>());
        }
    }

    GameObject _CheckSprite;
    GameObject CheckSprite
    {
        get
        {
            return _CheckSprite ?? (_CheckSprite = transform.Find("MiddleButtonContainer/EmailContainer/CheckSprite").gameObject);
        }
    }

    GameObject _SteamButton;
    GameObject SteamButton
    {
        get
        {
            return _SteamButton ?? (_SteamButton = transform.Find("MiddleButtonContainer/SteamButton").gameObject);
        }
    }

    /// <summary>
    /// The setter replaces the cached label, and setting it to null makes the next get look the
    /// label up again.
    /// </summary>
    UILabel _SteamButtonLabel;
    UILabel SteamButtonLabel
    {
        get
        {
            return _SteamButtonLabel ?? (_SteamButtonLabel = SteamButton.transform.Find("Label").GetComponent<UILabel>());
        }
        set
        {
            _SteamButtonLabel = value;
        }
    }

    GameObject _loginFacebookButton;
    GameObject loginFacebookButton
    {
        get
        {
            return _loginFacebookButton ?? (_loginFacebookButton = transform.Find("MiddleButtonContainer/LoginFacebookButton").gameObject);
        }
    }

    UILabel _loginFacebookButtonLabel;
    UILabel loginFacebookButtonLabel
    {
        get
        {
            return _loginFacebookButtonLabel ?? (_loginFacebookButtonLabel = loginFacebookButton.transform.Find("Label").GetComponent<UILabel>());
        }
    }

    UILabel _loginFacebookButtonDescription;
    UILabel loginFacebookButtonDescription
    {
        get
        {
            return _loginFacebookButtonDescription ?? (_loginFacebookButtonDescription = loginFacebookButton.transform.Find("Description").GetComponent<UILabel>());
        }
    }



    GameObject _setsButton;
    GameObject setsButton
    {
        get
        {
            if (_setsButton == null)
                _setsButton = transform.Find("MiddleButtonContainer/SetButton").gameObject;
            return _setsButton;
        }
    }

    GameObject _wikiButton;
    GameObject wikiButton
    {
        get
        {
            if (_wikiButton == null)
                _wikiButton = transform.Find("BottomButtonContainer/WikiButton").gameObject;
            return _wikiButton;
        }
    }

    GameObject _OKButton;
    GameObject OKButton
    {
        get
        {
            if (_OKButton == null)
                _OKButton = transform.Find("BottomButtonContainer/OKButton").gameObject;
            return _OKButton;
        }
    }

    GameObject _facebookButton;
    GameObject facebookButton
    {
        get
        {
            if (_facebookButton == null)
                _facebookButton = transform.Find("BottomButtonContainer/FacebookButton").gameObject;
            return _facebookButton;
        }
    }

    GameObject _TwitterButton;
    GameObject TwitterButton
    {
        get
        {
            if (_TwitterButton == null)
                _TwitterButton = transform.Find("BottomButtonContainer/TwitterButton").gameObject;
            return _TwitterButton;
        }
    }

    GameObject _CloseButton;
    GameObject CloseButton
    {
        get
        {
            if (_CloseButton == null)
                _CloseButton = transform.Find("CloseButton").gameObject;
            return _CloseButton;
        }
    }

    /// <summary>
    /// Runs every frame but acts only on Android, on the frame Escape is released, while
    /// WindowManager reports exactly two open windows and HasShownTutorials is false. Then
    /// onCloseButtonClick is queued as the back action, so the pending language is applied just as
    /// with the close button.
    /// </summary>
    void Update()
    {
        if ((Application.platform == RuntimePlatform.Android) && Input.GetKeyUp(KeyCode.Escape) && WindowManager.instance.openedCount == 2)
            if (!TutorialListener.HasShownTutorials)
            {
                WindowManager.addDelegateToBackAction(onCloseButtonClick);
            }
    }

    /// <summary>
    /// Start runs once per component, so each handler is registered once. The getters used here
    /// force the cached buttons to be found, and a missing path fails here rather than later.
    /// </summary>
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(CloseButton, onCloseButtonClick);
        ButtonEventListener.AddFunctionToButton(restorePurchasesButton, onRestorePurchasesClick);
        ButtonEventListener.AddFunctionToButton(loginFacebookButton, onLoginFacebookClick);
        ButtonEventListener.AddFunctionToButton(SteamButton, onSteamButton);
        ButtonEventListener.AddFunctionToButton(EmailContainerBtn.gameObject, OnEmailContainerBtn);
        ButtonEventListener.AddFunctionToButton(SupportButton.gameObject, onSupportButtonClick);
        ButtonEventListener.AddFunctionToButton(HelpButton.gameObject, onHelpButtonClick);

        ButtonEventListener.AddFunctionToButton(wikiButton, onWikikButtonClick);
        ButtonEventListener.AddFunctionToButton(OKButton, onOKButtonClick);
        ButtonEventListener.AddFunctionToButton(facebookButton, onFacebookButtonClick);
        ButtonEventListener.AddFunctionToButton(TwitterButton, onTwitterButtonClick);

        ButtonEventListener.AddFunctionToButton(musicButton, OnMusicClick);
        ButtonEventListener.AddFunctionToButton(soundButton, OnSoundClick);
        ButtonEventListener.AddFunctionToButton(messagesButton, OnMessagesClick);
        ButtonEventListener.AddFunctionToButton(nextLanguageButton, OnLanguageClick);
        ButtonEventListener.AddFunctionToButton(prevLanguageButton, OnPrevLanguageClick);

        ButtonEventListener.AddFunctionToButton(moreMusicButton, OnMoreMusicClick);
        ButtonEventListener.AddFunctionToButton(lesMusicButton, OnLesMusicClick);

        ButtonEventListener.AddFunctionToButton(moreSoundButton, OnMoreSoundClick);
        ButtonEventListener.AddFunctionToButton(lesSoundButton, OnLesSoundClick);

    }

    void onOKButtonClick()
    {
        MyUtil.OpenUrlFunction(Constants.OK_GROUP);
    }

    /// <summary>
    /// The pending language choice is applied only here, after the window is hidden. Hiding through
    /// Hide alone does not save or apply it.
    /// </summary>
    void onCloseButtonClick()
    {
        WindowManager.HideWindow(MoreWindow.NAME, true);
        CheckChangeLanguage();
    }

    void onWikikButtonClick()
    {
        MyUtil.OpenUrlFunction(Constants.WIKI_PAGE);
    }

    void onFacebookButtonClick()
    {
        MyUtil.OpenUrlFunction(Constants.FACEBOOK_GROUP);
    }

    void onTwitterButtonClick()
    {
        MyUtil.OpenUrlFunction(Constants.TWITTER_GROUP);
    }



    /// <summary>
    /// The purchase restore is delegated entirely to BankManager; the window shows no result here.
    /// </summary>
    void onRestorePurchasesClick() //RestorePurchases Button
    {
        BankManager.RestoreTransactions();
   
    }

    void OnEmailContainerBtn() //EmailContainer Button
    {
        WindowManager.ShowWindow(EmailWindow.NAME);
    }

    /// <summary>
    /// Once the email is recorded as sent, shows the check sprite, disables the button's collider,
    /// greys the button and switches to the done label. Otherwise it shows no check, keeps the
    /// button clickable and green, and uses the normal label. Show calls this on each opening.
    /// </summary>
    public void updateEmailContainer() // EmailContainer
    {
        CheckSprite.SetActive(UserDataStorage.EmailSendToServer);
        EmailContainerColide.enabled = !UserDataStorage.EmailSendToServer;
       
        if (!UserDataStorage.EmailSendToServer)//EmailSendToServer
            MyUtil.SetUIButtonSprite(UIButtonType.Green, EmailContainerBtn, EmailContainerLabel);
        else
            MyUtil.SetUIButtonSprite(UIButtonType.Grey, EmailContainerBtn, EmailContainerLabel);

        EmailContainerLabel.text = (!UserDataStorage.EmailSendToServer) ? Localization.instance.Get("#more_wind_email_btn") : Localization.instance.Get("#more_wind_email_btn_done");
    }

    void onSteamButton()
    {

    }

    /// <summary>
    /// Logout restarts the game at once. Login passes RestartGame as the success callback, so the
    /// restart happens only if TryLogin invokes it. The null argument and the true flag are passed
    /// through as they stand.
    /// </summary>
    void onLoginFacebookClick()
    {

        if (FB.IsLoggedIn)
        {
            LoginHelper.Logout(LoginHelper.LoginUtils.LoginType.Facebook);
            Initializer.RestartGame();
        }
        else
        {
            LoginHelper.TryLogin(() => { Initializer.RestartGame(); }, null, true, LoginHelper.LoginUtils.LoginType.Facebook);
        }
    }

    void onHelpButtonClick()
    {
        // ShowHelp is wrapped in a delegate so that it runs through WindowManager's fade
        // transition, with 1f as its argument, instead of opening immediately.
        VoidDelegate del = () => HelpWindow.ShowHelp("main", 1);
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(del, 1f);
        
    }

    void onSupportButtonClick()
    {
        SupportWindow.ShowSupportWindow(false);
    }

    /// <summary>
    /// Button states are set before base.Show and the settings views after it. The refresh button
    /// is white and clickable only when LevelCompleted returns true for the level built from
    /// "Level_1_3_1" and "Sector"; otherwise it is grey with its collider off. The Facebook label,
    /// description and colour (green when logged in, grey otherwise) reflect FB.IsLoggedIn at the
    /// moment of showing and are not updated while the window stays open.
    /// </summary>
    public override void Show()
    {
        restorePurchasesLabel.text = Localization.instance.Get("#restore_transactions_label");
        // The map is disabled and then re-enabled at once, so it ends up enabled; the two calls
        // must stay in this order.
        MapManager.SetMapEnabled(false);
        MapManager.SetMapEnabled(true);
        MyUtil.SetUIButtonSprite(
            UserDataStorage.LevelCompleted(new MapLevelDataObscured("Level_1_3_1", "Sector")) ? UIButtonType.White : UIButtonType.Grey,
            refreshWarlordButton.GetComponent<UIImageButton>(), refreshButtonLabel);
        refreshWarlordButton.GetComponent<BoxCollider>().enabled = UserDataStorage.LevelCompleted(new MapLevelDataObscured("Level_1_3_1", "Sector"));

        string label = FB.IsLoggedIn ? "#more_window_fb_logout" : "#more_window_fb_login";
        string desr =  FB.IsLoggedIn  ? "#more_window_fb_logout_descr" : "#more_window_fb_login_descr";
        loginFacebookButtonLabel.text = Localization.instance.Get(label);
        loginFacebookButtonDescription.text = Localization.instance.Get(desr);
        MyUtil.SetUIButtonSprite(FB.IsLoggedIn
            ? UIButtonType.Green
            : UIButtonType.Grey, loginFacebookButton.GetComponent<UIImageButton>(), loginFacebookButtonLabel);

        base.Show();
        TopPanel.instance.depthEnabled(true);

        updateEmailContainer();

        // These calls reload every view from stored values. A language picked but not applied
        // during an earlier opening is therefore dropped, and the arrows start again from
        // currentLanguage.
        InitMusicState();
        InitSoundState();
        InitMessagesState();
        InitLanguageView();
    }

    public override void Hide()
    {
        // Reverses the depthEnabled(true) call made in Show.
        base.Hide();
        TopPanel.instance.depthEnabled(false);
    }

    void OnMusicClick()
    {
        Debug.Log("!!");
        // Flips the stored flag; InitMusicState then redraws the cross and the percent label from
        // storage.
        UserDataStorage.Music = !UserDataStorage.Music;
        InitMusicState();
    }

    void OnSoundClick()
    {
        UserDataStorage.Sound = !UserDataStorage.Sound;
        InitSoundState();
    }

    void OnMessagesClick()
    {
        // Push messages have no percent label, so only the cross needs redrawing.
        UserDataStorage.PushMessages = !UserDataStorage.PushMessages;
        InitMessagesState();
    }

    void OnMoreMusicClick()
    {
        // Steps the stored value by 10. Any limit is left to the UserDataStorage setter, and the
        // label re-reads the stored value, so it shows what was actually kept, e.g. 50 becomes
        // "60%".
        UserDataStorage.MusicVal += 10;
        Music_Per_TF.text = UserDataStorage.MusicVal + "%";
    }
    void OnLesMusicClick()
    {
        // Same as OnMoreMusicClick but steps down by 10, e.g. 50 becomes "40%".
        UserDataStorage.MusicVal -= 10;
        Music_Per_TF.text = UserDataStorage.MusicVal + "%";
    }

    void OnMoreSoundClick()
    {
        // Same 10-step pattern for the sound volume, e.g. 30 becomes "40%".
        UserDataStorage.SoundVal += 10;
        Sound_Per_TF.text = UserDataStorage.SoundVal + "%";
    }
    void OnLesSoundClick()
    {
        UserDataStorage.SoundVal -= 10;
        Sound_Per_TF.text = UserDataStorage.SoundVal + "%";
    }

    void OnLanguageClick()
    {
        // Only changes the preview. Localization picks the next language relative to
        // chosenLanguage, not to currentLanguage, so repeated clicks keep advancing.
        Language newLanguage = Localization.instance.GetNextLanguageToInclude(chosenLanguage);
        SetLanguageView(newLanguage);
    }

    void OnPrevLanguageClick()
    {
        Language newLanguage = Localization.instance.GetPreviousLanguageToInclude(chosenLanguage);
        SetLanguageView(newLanguage);
    }

    void InitMusicState()
    {
        // When music is off, the cross shows and the percent label is hidden, but its text is
        // still refreshed so it is correct when shown again.
        musicCross.SetActive(!UserDataStorage.Music);
        Music_Per_TF.enabled = UserDataStorage.Music;
        Music_Per_TF.text = UserDataStorage.MusicVal + "%";
    }

    void InitSoundState()
    {
        // Mirrors InitMusicState for the sound flag and SoundVal.
        soundCross.SetActive(!UserDataStorage.Sound);
        Sound_Per_TF.enabled = UserDataStorage.Sound;
        Sound_Per_TF.text = UserDataStorage.SoundVal + "%";
    }

    void InitMessagesState()
    {
        messagesCross.SetActive(!UserDataStorage.PushMessages);
    }

    void InitLanguageView()
    {
        // Starts the preview from the language in use, which also resets chosenLanguage.
        Language lan = Localization.instance.currentLanguage;   
        SetLanguageView(lan);
    }

    /// <summary>
    /// Shows only the flag object whose key equals language and hides the rest; if language is not
    /// in LanguagesDict, every flag is hidden. The name comes from the key "#language_" plus the
    /// lowercased enum name.
    /// </summary>
    void SetLanguageView(Language language)
    {
        chosenLanguage = language;
        foreach (KeyValuePair<Language, GameObject> pair in LanguagesDict)
        {
            pair.Value.SetActive(pair.Key == language);
        }
        Language_Name_TF.text = Localization.instance.Get("#language_" + language.ToString().ToLower());
    }

    /// <summary>
    /// Saves chosenLanguage as preferred on every call, even when it is unchanged. Only when it
    /// differs from currentLanguage does it switch currentLanguage and, if the map window is shown,
    /// call Show on it again so it is redrawn.
    /// </summary>
    void CheckChangeLanguage()
    {
        Localization.instance.SetPreferedLanguage(chosenLanguage);
        if (chosenLanguage != Localization.instance.currentLanguage)
        {
            Localization.instance.currentLanguage = chosenLanguage;
            if (MapWindow.IsInstantiatedAndShown())
            {
                MapWindow.instance.Show();
            }
            else if (BackPackWindow.IsInstantiatedAndShown())
            {
            }
        }
    }
}
