/*
 * Builds one row of a rating list from the EnvRatingPlayer in Data. The row shows the place,
 * level, flag, name, rating, the reward of the echelon the row's position falls into, colours for
 * the top three places and for the player's own row, and an attack button for PvP.
 * CreateRatingElement instantiates the shared prefab under a parent and sets Data, but it does not
 * call Init. Init must follow, and it reads both Data and the current rating and duration types of
 * RatingWindow.instance. Info and attack clicks close the rating window inside a faded window
 * change.
 */
using UnityEngine;

public class RatingElement : MonoBehaviourExt
{
    private const int MIN_ECHELON = 1;
    private const int MAX_ECHELON = 5;

    private const float FLAG_OFFSET = 0f;

    private const bool SHOW_FLY_TEXT = false;
    private static Vector3 FLY_TEXT_POSITION = new Vector3(0, 25, 0);
    private static Vector3 FLY_TEXT_SCALE = new Vector3(1, 1, 1);

    /// <summary>
    /// Shared by every row; it is loaded from Resources on the first read of elementPref and reused
    /// after that.
    /// </summary>
    private static GameObject _elementPref = null;
    /// <summary>
    /// Vector2.zero means the size has not been measured yet, so a measured size of zero would be
    /// measured again on every read.
    /// </summary>
    private static Vector2 _StandartElementRectangle = Vector2.zero;

    static GameObject elementPref
    {
        get 
        {
            if(_elementPref == null)
                _elementPref = (GameObject) Resources.Load("Prefabs/RatingElement_new2");
            return _elementPref;
        }
    }

    /// <summary>
    /// On first use it builds a throwaway row, reads the absolute NGUI widget bounds, keeps only
    /// the x and y sizes, and destroys the row. The row is never passed through Init, so the size
    /// is that of the prefab's default content.
    /// </summary>
    public static Vector2 StandartElementRectangle
    {
        get
        {
            if (_StandartElementRectangle == Vector2.zero)
            {
                RatingElement rating_element = CreateFakeRatingElement();
                var el_bounds = NGUIMath.CalculateAbsoluteWidgetBounds(rating_element.transform, false);
                _StandartElementRectangle = new Vector2(el_bounds.size.x, el_bounds.size.y);
                Object.Destroy(rating_element.gameObject);
            }
            return _StandartElementRectangle;
        }
    }

 
    public Transform RewardContainer;
    public UISprite BG;
    public UISprite Frame;
    public DraggableDescriptionShower RatingTip;
    public DraggableDescriptionShower playerFriendTip;

    public UILabel Player_Level_TF;
    public UILabel Player_Name_TF;

    public UISprite Flag_Sprite;
    public UISprite RatingIcon;
    public UILabel Rating_TF;
    public UILabel Place_TF;

    public GameObject Dots_Separator;

    public GameObject Info_Sprite;

    public UISprite Reward_Sprite;
    public Monster Monster_Reward;
    public UILabel RewardCount_TF;
    
    public UIImageButton AttackButton;
    public UILabel Attack_TF;

    public UISprite Friend_Icon;

    /// <summary>
    /// Must be set before Init; CreateRatingElement assigns it.
    /// </summary>
    public EnvRatingPlayer Data;



    /// <summary>
    /// show_dots_separator only toggles Dots_Separator; every other value comes from Data and
    /// RatingWindow.instance.
    /// </summary>
    public void Init(bool show_dots_separator)
    {
        // The player total for the current rating and duration is needed because echelons are
        // looked up by position within that total.
        int total_players = RatingInfo.GetTotalPlayers(RatingWindow.instance.CurRatingType, RatingWindow.instance.CurDurationType);
        // cur_echelon may be null; then the reward container is hidden.
        EchelonData cur_echelon = EchelonsDataHelper.GetEchelonByPosition(RatingWindow.instance.CurRatingType, RatingWindow.instance.CurDurationType, total_players, Data.position);

        // Data.position is zero-based, so position 0 is shown as "1".
        Place_TF.text = (Data.position + 1).ToString();
        SetRatingIcon(RatingWindow.instance.CurRatingType);
        Player_Level_TF.text = Data.level.ToString();
        Flag_Sprite.spriteName = Data.GetSpriteByCountry();

        string plr_name = Data.playerName;
        if(Data.Is_Friend)
        {
            playerFriendTip.tipString = Localization.instance.Get("#rating_friend_descr");
        }
        else
        {
            // For non-friends the name label's BoxCollider is switched off, so the name takes no
            // touches. Friends keep the prefab's collider and get the friend tip text.
            Player_Name_TF.GetComponent<BoxCollider>().enabled = false;
        }
        Friend_Icon.gameObject.SetActive(Data.Is_Friend);
		Player_Name_TF.text = plr_name;
        
        Rating_TF.text = Data.rating.ToString();
        
        string descr = string.Empty;
        // Only PvP gets the PvP description; every other rating type falls through to the PvE
        // text.
        if(RatingWindow.instance.CurRatingType == JalviRo.RatingType.PvP)
            descr = "#rating_pvp_descr";
        else
            descr = "#rating_pve_descr";
        RatingTip.tipString = Localization.instance.Get(descr);

        Dots_Separator.SetActive(show_dots_separator);

        // Shown first when there is an echelon so the reward children can be configured;
        // SetEchelonReward hides it again when the echelon has no reward.
        RewardContainer.gameObject.SetActive(cur_echelon != null);
        if (cur_echelon != null)
            SetEchelonReward(cur_echelon);

        // Runs after the reward setup and reads Data.position and Data.accountId to pick the
        // colours.
        SetFrameAndBG();
        
        InitAttackButton();
    }

    private void InitAttackButton()
    {
        // The button is visible only on the PvP tab, on another player's row, and when
        // FieldController.inField is false. Its look and click handlers are still set while it is
        // hidden.
        bool isPvPTab = RatingWindow.instance.CurRatingType == JalviRo.RatingType.PvP;
        bool myAccount = Data.accountId == JalviRo.GetAccountId();
        bool inField = FieldController.inField;
        AttackButton.gameObject.SetActive(isPvPTab && !myAccount && !inField);

        // When CanAttack is false the button stays visible but turns blue with the defeated label,
        // and OnAttackClick ignores the click.
        SetAttackButtonEnabled(Data.CanAttack);

        // Sets the click handlers; calling Init again replaces them rather than adding more.
        ButtonEventListener.AddFunctionToButton(AttackButton.gameObject, OnAttackClick);
        ButtonEventListener.AddFunctionToButton(Info_Sprite, OnInfoClick);
    }

    private void SetAttackButtonEnabled(bool _enabled)
    {
        UIButtonType type = _enabled ? UIButtonType.green : UIButtonType.blue;
        MyUtil.SetUIButtonSprite(type, AttackButton, Attack_TF);

        string key = _enabled ? "#rating_element_button_attack" : "#rating_element_button_defeated";
        Attack_TF.text = Localization.instance.Get(key);
    }

    /// <summary>
    /// Swaps the icon sprite while keeping its aspect ratio and setting its height to the old x
    /// scale. Example: old x scale 40, sprite 20x10: MakePixelPerfect gives (20,10), mult = 40/10 =
    /// 4, result (80,40). The z scale is multiplied by mult too.
    /// </summary>
    private void SetRatingIcon(JalviRo.RatingType rating_type)
	{
		string sprite_name = EnvRatingPlayer.GetSpriteNameByType(rating_type);
		float curScaleX = RatingIcon.transform.localScale.x;
		RatingIcon.spriteName = sprite_name;
		RatingIcon.MakePixelPerfect();
		float mult = curScaleX / RatingIcon.transform.localScale.y;
		RatingIcon.transform.localScale *= mult;
	}

    /// <summary>
    /// MONSTER, RECIPE and WARLORD_RECIPE rewards are shown through Monster_Reward, and every other
    /// type is shown as a sprite. A recipe shows the monster id from GetRecipedMonsterId rather
    /// than GetMonsterId.
    /// </summary>
    private void SetEchelonReward(EchelonData cur_echelon)
    {
        LevelReward cur_reward = cur_echelon.reward;

        bool has_reward = cur_reward != null;
        if (has_reward)
        {
            string sprite_nm = string.Empty;
            bool show_monster = false;
            bool show_sprite = false;

            RewardCount_TF.text = cur_reward.quantity.ToString();

            if (cur_reward.Type == LevelReward.RewardType.MONSTER || cur_reward.Type == LevelReward.RewardType.RECIPE || cur_reward.Type == LevelReward.RewardType.WARLORD_RECIPE)
            {
                show_monster = true;
                show_sprite = false;

                MonsterData reward_monster_data = null;

                if (cur_reward.Type == LevelReward.RewardType.MONSTER)
                { 
                    reward_monster_data = MonsterDataHelper.GetMonsterDataById(cur_reward.GetMonsterId());
                }
                else
                {
                    reward_monster_data = MonsterDataHelper.GetMonsterDataById(cur_reward.GetRecipedMonsterId());
                }
                

                // If no MonsterData is found, Monster_Reward keeps whatever Data it already had
                // but is still shown.
                if (reward_monster_data != null)
                    Monster_Reward.Data = reward_monster_data;

            }
            else
            {
                show_monster = false;
                show_sprite = true;

                sprite_nm = cur_reward.GetInterfaceSpriteByType();
            }

            Monster_Reward.gameObject.SetActive(show_monster);
            Reward_Sprite.gameObject.SetActive(show_sprite);

            // The sprite keeps its previous height and takes its width from the new sprite's
            // aspect. Example: old y scale 30, sprite 60x20: pixel-perfect gives (60,20), mult =
            // 1.5, result (90,30,1).
            if (show_sprite)
            {

                Reward_Sprite.spriteName = sprite_nm;
                float curScaleY = Reward_Sprite.transform.localScale.y;
                
                Reward_Sprite.MakePixelPerfect();
                float mult = curScaleY / Reward_Sprite.transform.localScale.y;
                Reward_Sprite.transform.localScale = new Vector3(Reward_Sprite.transform.localScale.x * mult, curScaleY, 1);
            }

        }

        // This overrides the SetActive call in Init, so an echelon with a null reward ends with
        // the container hidden.
        RewardContainer.gameObject.SetActive(has_reward);

    }

    /// <summary>
    /// Places 0, 1 and 2 use the same "silver_frame" sprite, tinted with the gold, silver and
    /// bronze colours. All other places use "frame_small_2" with the normal colours.
    /// </summary>
    private void SetFrameAndBG()
    {
        string frame_sprite_name = string.Empty;

        Color frame_color = Color.white;
        Color bg_color = Color.white;
		Color nameColor = Color.white;

        switch (Data.position)
        {
            case 0:
                frame_sprite_name = "silver_frame";

                frame_color = MyUtil.GOLD_FRAME_COLOR;
                bg_color = MyUtil.GOLD_BG_COLOR;
                break;
            case 1:
                frame_sprite_name = "silver_frame";

                frame_color = MyUtil.SILVER_FRAME_COLOR;
                bg_color = MyUtil.SILVER_BG_COLOR;
                break;
            case 2:
               frame_sprite_name = "silver_frame";

                frame_color = MyUtil.BRONZE_FRAME_COLOR;
                bg_color = MyUtil.BRONZE_BG_COLOR;
                break;
            default:
                frame_sprite_name = "frame_small_2";

                frame_color = MyUtil.NORMAL_FRAME_COLOR;
                bg_color = MyUtil.NORMAL_BG_COLOR;
                break;
        }

        // The player's own row replaces only the background and name colours, so a top-three frame
        // tint is kept.
        if (Data.accountId == JalviRo.GetAccountId())
        {
            bg_color = MyUtil.THIS_PLAYER_BG_COLOR;
            nameColor = MyUtil.THIS_PLAYER_NAME_COLOR;
        }
        else
            nameColor = MyUtil.NORMAL_NAME_COLOR;

        Frame.spriteName = frame_sprite_name;
        Frame.color = frame_color;
        BG.color = bg_color;
        Player_Name_TF.color = nameColor;
    }

	/// <summary>
	/// Inside the faded change it hides the rating window and records in PlayerInfoWindow.cameFrom
	/// where to return. It checks the level-completed, PvP-defeat and match-log windows in that
	/// order, and the first shown one wins. It then opens the player info window for this row's
	/// account.
	/// </summary>
	private void OnInfoClick()
	{
		Common.VoidDelegate del = delegate()
		{
            RatingWindow.HideRatingWindow();
			if (LevelCompletedWindow.IsInstantiatedAndShown())
			{
                WindowManager.SetBackFadeEnabled(false);
				PlayerInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.RatingWindowFromLevelCompleted;
				WindowManager.HideWindow(LevelCompletedWindow.NAME);
			}
            else if (PvPDefeatWindow.IsInstantiatedAndShown())
            {
                WindowManager.SetBackFadeEnabled(false);
                PlayerInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.RatingWindowFromPvPDefeat;
                WindowManager.HideWindow(PvPDefeatWindow.NAME);
            }
            else if (MatchLogWindow.IsInstantiatedAndShown()) {
                MatchLogWindow.HideMatchLogWindow();
                PlayerInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.RatingWindowFromMatchLog;
            }
			else
			{
				PlayerInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.RatingWindow;
			}
            PlayerInfoWindow.initPlayerInfoWindow(Data.accountId, Data.Is_Friend);
		};
		
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(del, 1f);

	}


    /// <summary>
    /// Clicks on a row that cannot be attacked do nothing. With Rage at zero or below, the rage
    /// window opens and is handed Attack to run. Otherwise the attack starts at once.
    /// </summary>
    private void OnAttackClick()
    {
        if (Data.CanAttack == true)
        {
            if (UserDataStorage.Rage <= 0)
            {
                EnergyWindow.ShowRageWindow(1, Attack);
            }
            else
            {
                Attack();
            }
        }
    }

    /// <summary>
    /// The energy window is hidden in case the attack came through the rage path. AttackFromRating
    /// is set before the wait-for-result window opens for this account.
    /// </summary>
    private void Attack()
    {
        Common.VoidDelegate del = delegate()
        {
            WindowManager.HideWindow(EnergyWindow.NAME);
            RatingWindow.HideRatingWindow(true);
            JalviRo.AttackFromRating = true;
            WaitForResultWindow.ShowWaitForResultWindow(Data.accountId);
        };

        WindowManager.instance.TweenWindowChangeFadeWithDelegate(del, 1f);
    }

    /// <summary>
    /// Only x and y of the prefab scale are multiplied, so z keeps the prefab's value. Example:
    /// prefab scale (1,1,1) with scaleMult 0.8 gives (0.8,0.8,1). The object is named from the
    /// one-based place, so position 4 becomes "rating_element5".
    /// </summary>
    public static RatingElement CreateRatingElement(Transform item_parent, Vector3 coords, float scaleMult, EnvRatingPlayer rating_data)
    {
        GameObject new_element_go = GameObject.Instantiate(RatingElement.elementPref) as GameObject;
        new_element_go.transform.parent = item_parent;
        new_element_go.transform.localPosition = coords;
        Vector3 curScale = RatingElement.elementPref.transform.localScale;
        curScale.x *= scaleMult;
        curScale.y *= scaleMult;
        new_element_go.transform.localScale = curScale;

        new_element_go.name = "rating_element" + (rating_data.position + 1);

        RatingElement new_rating_element = new_element_go.GetComponent<RatingElement>();

        new_rating_element.Data = rating_data;

        return new_rating_element;
    }



    static RatingElement CreateFakeRatingElement()
    {
        GameObject new_element_go = GameObject.Instantiate(RatingElement.elementPref) as GameObject;
        // The row is parked at (-1000,-1000) under the GUI root so it can be measured away from
        // the visible rows.
        new_element_go.transform.parent = Initializer.GUI_Root.transform;
        new_element_go.transform.localPosition = new Vector3(-1000f, -1000f, 0);

        new_element_go.name = "fake_friend_to_remove";

        RatingElement new_element_el = new_element_go.GetComponent<RatingElement>();

		return new_element_el;
    }
}
