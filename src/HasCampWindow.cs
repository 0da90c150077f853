/*
 * Shows a dialog at game start when a saved camp exists, offering to start the camp's level or
 * forget the camp. Its child widgets are found by transform path on first use and cached in
 * underscore fields. ShowHasCampWindow stores the camp, hides the close button, binds the two
 * buttons, fills the texts from Localization with the level name substituted, sizes the icon and
 * shows the window. Going to camp hides the window and starts the battle in the middle of a fade;
 * forgetting clears the camp and just hides the window.
 */
using UnityEngine;

public class HasCampWindow : WindowScriptCore< HasCampWindow >
{
    #region Names
    private GameObject _CloseButton;
    private UILabel _Title_TF;
    private UILabel _Descr_TF;
    private GameObject _GoToCampButton;
    private UILabel _GoToCamp_TF;
    private UISprite _GoToCamp_Pic;
    private GameObject _FightAnywayButton;
    private UILabel _FightAnyway_TF;
    private UISprite _FightAnyway_Pic;
    private UISprite __fade;

    /// <summary>
    /// Each property below looks its child up by path on first access and caches it; if the path
    /// does not exist, Find returns null and reading gameObject or calling GetComponent on it
    /// fails.
    /// </summary>
    private GameObject CloseButton
    {
        get
        {
            if ( _CloseButton == null )
            {
                _CloseButton = transform.Find( "CloseButton" ).gameObject;
            }
            return _CloseButton;
        }
    }

    private UILabel Title_TF
    {
        get
        {
            if ( this._Title_TF == null )
            {
                this._Title_TF = transform.Find("Top/Title_TF").GetComponent<UILabel>();
            }
            return this._Title_TF;
        }
    }

    private UILabel Descr_TF
    {
        get
        {
            if ( this._Descr_TF == null )
            {
                this._Descr_TF = transform.Find("Middle/Descr_TF").GetComponent<UILabel>();
            }
            return this._Descr_TF;
        }
    }

    private GameObject GoToCampButton
    {
        get
        {
            if ( this._GoToCampButton == null )
            {
                this._GoToCampButton = transform.Find("Bottom/GoToCampButton").gameObject;
            }
            return this._GoToCampButton;
        }
    }

    private UILabel GoToCamp_TF
    {
        get
        {
            if ( this._GoToCamp_TF == null )
            {
                // Searched under GoToCampButton, so resolving this label also resolves and caches
                // that button.
                this._GoToCamp_TF = GoToCampButton.transform.Find("GoToCamp_TF").GetComponent<UILabel>();
            }
            return this._GoToCamp_TF;
        }
    }

    private UISprite GoToCamp_Pic
    {
        get
        {
            if ( this._GoToCamp_Pic == null )
            {
                this._GoToCamp_Pic = GoToCampButton.transform.Find("GoToCamp_Pic").GetComponent<UISprite>();
            }
            return this._GoToCamp_Pic;
        }
    }

    private GameObject FightAnywayButton
    {
        get
        {
            if ( this._FightAnywayButton == null )
            {
                this._FightAnywayButton = transform.Find("Bottom/FightAnywayButton").gameObject;
            }
            return this._FightAnywayButton;
        }
    }

    private UILabel FightAnyway_TF
    {
        get
        {
            if ( this._FightAnyway_TF == null )
            {
                this._FightAnyway_TF = FightAnywayButton.transform.Find("FightAnyway_TF").GetComponent<UILabel>();
            }
            return this._FightAnyway_TF;
        }
    }

    private UISprite FightAnyway_Pic
    {
        get
        {
            if ( this._FightAnyway_Pic == null )
            {
                this._FightAnyway_Pic = FightAnywayButton.transform.Find("FightAnyway_Pic").GetComponent<UISprite>();
            }
            return this._FightAnyway_Pic;
        }
    }

    private UISprite _fade
    {
        get
        {
            if (__fade == null)
            {
                __fade = transform.Find("Fade").GetComponent<UISprite>();
            }
            return __fade;
        }
    }
    #endregion

    private void Start()
    {
        ButtonEventListener.AddFunctionToButton( CloseButton, onCloseButtonClick );
    }

    public override void Show()
    {
        base.Show();
        // After the base show, the fade sprite is tweened in over 0.2 s.
        tweenShow(_fade, .2f);
    }

    public override void Hide()
    {
        base.Hide();
    }

    /// <summary>
    /// Triggers the FightAnyway button's listener, which after ShowHasCampWindow runs
    /// OnForgetCampClickAtStart.
    /// </summary>
    public static void FakeContinueClick()
    {
        instance.FightAnywayButton.GetComponent<ButtonListener>().FakeClick();
    }

    public CampData curCamp;

    /// <summary>
    /// Target x scale for the fight-anyway icon in AssignCFightAnywayPic.
    /// </summary>
    static float MAX_PICTURE_SIZE = 100;

    public static void ShowHasCampWindow()
    {
        // The camp is stored so OnGoToCampButtonClick starts the level that was current when the
        // dialog opened.
        instance.curCamp = UserDataSaveModule.getCamp.camp;

        instance.CloseButton.SetActive( false );

        // Button handlers are bound here on each call rather than in Start.
        ButtonEventListener.AddFunctionToButton( instance.GoToCampButton, instance.OnGoToCampButtonClick );
        ButtonEventListener.AddFunctionToButton( instance.FightAnywayButton, instance.OnForgetCampClickAtStart );

        MapLevelData mapLevelData = UserDataSaveModule.getCamp.camp.campLevel;
        MapLevelDataObscured obsc = (MapLevelDataObscured)mapLevelData;
        string levelName = obsc.GetLevelName();

        instance.Title_TF.text = Localization.instance.Get( "#has_camp_title" );

        // The %stage% placeholder in the localized description is replaced with the camp level's
        // name.
        instance.Descr_TF.text = Localization.instance.Get( "#has_camp_descr" ).Replace( "%stage%", levelName );

        instance.GoToCamp_TF.text = Localization.instance.Get( "#go_to_camp" );

        instance.FightAnyway_TF.text = Localization.instance.Get( "#forget_camp_at_game_start" );
        instance.AssignCFightAnywayPic( "shater_1" );
        WindowManager.ShowWindow( NAME );
    }

    private void OnGoToCampButtonClick()
    {
        Common.VoidDelegate midDelegate = delegate
        {
            WindowManager.HideWindow( NAME, true );
            // Runs at the midpoint of the fade, so the window vanishes and the battle starts while
            // the screen is covered.
            MapManager.StartBattleOnLevel( (MapLevelDataObscured)this.curCamp.campLevel );
        };

        WindowManager.instance.TweenWindowChangeFadeWithDelegate( midDelegate, 1 );
    }

    /// <summary>
    /// Clears the saved camp and hides the window with no fade, staying on the current screen.
    /// </summary>
    private void OnForgetCampClickAtStart()
    {
        UserDataSaveModule.ForgetCamp();
        WindowManager.HideWindow( NAME, true );
    }

    private void onCloseButtonClick()
    {
        WindowManager.HideWindow( NAME, true );
    }

    /// <summary>
    /// MakePixelPerfect sets the sprite to its native size, then the scale is multiplied evenly so
    /// that x becomes MAX_PICTURE_SIZE. Example: a native x scale of 50 gives a factor of 2, so x
    /// becomes 100 and y doubles too, keeping the aspect ratio.
    /// </summary>
    void AssignCFightAnywayPic( string sprite_name )
    {
        FightAnyway_Pic.spriteName = sprite_name;
        FightAnyway_Pic.MakePixelPerfect();
        float scaleFactor = MAX_PICTURE_SIZE / FightAnyway_Pic.transform.localScale.x;
        FightAnyway_Pic.transform.localScale *= scaleFactor;
    }
}
