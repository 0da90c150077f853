/*
 * Builds and fills one row of a league tournament ranking list from a LeaguePlayerRating.
 * CreateTournamentElememt instantiates the cached prefab under a parent, scales its background to
 * a requested rectangle measured against the prefab's standard size, and assigns Data. Init must
 * run after Data is set, because every step reads it together with the current tournament and
 * player league held by the TournamentWindow instance. Init fills the labels, the place and
 * promote/demote markers, the reward, the frame colours and the attack button. The info and attack
 * buttons fade to other windows through WindowManager.
 */
using UnityEngine;

public class TournamentElement : MonoBehaviourExt
{
	#region PreferenceElement

	private static readonly Vector3 FLY_TEXT_POSITION = new Vector3(0f, 25f, 0f);
	private static readonly Vector3 FLY_TEXT_SCALE = new Vector3(1f, 1f, 1f);
	const bool SHOW_FLY_TEXT = false;
		
	/// <summary>
	/// The prefab is loaded from Resources on first access and reused for every later instance.
	/// </summary>
	private static TournamentElement _elementPref;
	private static TournamentElement elementPref {
		get {
			if (_elementPref == null) {
				_elementPref = Resources.Load<TournamentElement>("Prefabs/TournamentElement_new");
			}
			return _elementPref;
		}
	}

	/// <summary>
	/// Vector2.zero marks "not measured yet", so a prefab that measures as zero would be measured
	/// again on each access.
	/// </summary>
	private static Vector2 _StandartElementRectangle;
	//Here we create fake and remove it because we need correct rectangle..
	public static Vector2 StandartElementRectangle 
	{
		get
		{
			if (_StandartElementRectangle == Vector2.zero)
			{
				// A throwaway instance is needed because NGUI bounds can only be measured on a
				// live widget hierarchy; it is destroyed straight after measuring.
				TournamentElement fake = CreateFakeTournamentElement();
				Vector3 size = NGUIMath.CalculateAbsoluteWidgetBounds(fake.transform).size;
				_StandartElementRectangle = new Vector2(size.x, size.y);
				GameObject.Destroy(fake.gameObject);
			}
			return _StandartElementRectangle;
		}
	}

	/// <summary>
	/// Only the BG sprite is rescaled, as requested size divided by standard size, times BG's
	/// current scale. Example: standard 400x100, requested 200x100, BG scale x 2 gives x = 200 /
	/// 400 * 2 = 1. Other children keep their size.
	/// </summary>
	public static TournamentElement CreateTournamentElememt(Transform item_parent, Vector3 coords, Vector2 itemRectangle, LeaguePlayerRating _data)
	{
		TournamentElement item = GameObject.Instantiate(elementPref) as TournamentElement;

		item.transform.parent = item_parent;
		item.transform.localPosition = coords;

		float _scaleX;
		float _scaleY;

		_scaleX = itemRectangle.x / StandartElementRectangle.x * item.BG.transform.localScale.x;
		_scaleY = itemRectangle.y / StandartElementRectangle.y * item.BG.transform.localScale.y;

		item.BG.transform.localScale = new Vector3(_scaleX, _scaleY, 1f);
		
		// Position is 0-based, so position 0 produces the name "tournament_element1".
		item.name = "tournament_element" + (_data.position + 1).ToString();
		item.Data = _data;

		return item;
	}

	//Placed off screen so it is not visible before it gets destroyed..
	private static TournamentElement CreateFakeTournamentElement()
	{
		TournamentElement item = GameObject.Instantiate(elementPref) as TournamentElement;
		
		item.transform.parent = Initializer.GUI_Root.transform;
		item.transform.localPosition = new Vector3(-1000, -1000, 0);
		item.name = "fake_element_to_remove";

		return item;
	}
	#endregion

	#region Object variables
	public DraggableDescriptionShower LeagueChangeTip;

	public UILabel Place_TF;
	public UISprite League_Up;
	public UISprite League_Down;
	public UISprite League_Same;

	public UISprite BG;
	public UISprite Frame;

	public UILabel Player_Level_TF;
	public UILabel Player_Name_TF;
	public UISprite Flag_Sprite;
	public UILabel Rating_TF;

	public UISprite Reward_Sprite;
	public UISprite RewardCollected_Sprite;
	public Monster Monster_Reward;
	public UILabel RewardCount_TF;
	public UILabel MonsterGrade_TF;

	public UIImageButton AttackButton;
	public UILabel Attack_TF;


	public GameObject Info_Sprite;

	public UISprite Friend_Icon;

	public LeaguePlayerRating Data;
	#endregion
	
	#region Init Methods
	/// <summary>
	/// Expects Data to be assigned and the TournamentWindow instance to hold the current tournament
	/// and league, since InitPlace and InitReward read both.
	/// </summary>
	public void Init(int league_id)
	{
		//Init level id
		Player_Level_TF.text = Data.level.ToString();

		//Init Country Flag
		Flag_Sprite.spriteName = Data.GetSpriteByCountry();


		//Init Nick
		string playerName = Data.playerName;
		Friend_Icon.gameObject.SetActive(Data.Is_Friend);
		Player_Name_TF.text = playerName;
		

		//Init Rating 
		Rating_TF.text = Data.rating.ToString();

		//Init Info Button
		ButtonEventListener.AddFunctionToButton(Info_Sprite, OnInfoClick);

		//Init Left corner Place of tile
		InitPlace(Data.position);

		//Init Reward object
		InitReward();

		SetFrameAndBG();

		//Init Attack Button
		InitAttackButton();
	}

	private void OnInfoClick()
	{		
		// Runs once the fade finishes; cameFrom is set before the info window is initialised so it
		// records the tournament window as its origin.
		Common.VoidDelegate showWindowDelegate = delegate {
			PlayerInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.TournamentWindow;
			PlayerInfoWindow.initPlayerInfoWindow(Data.account_id, Data.Is_Friend);
			TournamentWindow.HideTournamentWindow(false); 
		};

		WindowManager.instance.TweenWindowChangeFadeWithDelegate(showWindowDelegate, 1f);
	}

	//Init first places like promote/demote but last places - oppisite 
	private void InitPlace(int position)
	{
		TournamentData tournament = WindowScriptCore<TournamentWindow>.instance.CurrentTournament;
		LeagueServerData current_league = WindowScriptCore<TournamentWindow>.instance.PlayerLeague;
		
		//Check if we are in first or last players
		int actual_place = position + 1;
		// Example: 20 players with last_places 5 gives last_places_start = 16, so places 16 to 20
		// form the bottom zone. Places are 1-based here.
		int last_places_start = tournament.players_in_team - tournament.last_places + 1;
		
		//Define promote/demote/same
		bool promote = false;
		bool demote = false;
		bool same = false;
		
		//these flags will help us find out land of situation based on current league
		bool is_first_league = current_league.level == 1;
		// Level 1 cannot demote and level leagues_amount cannot promote, so the matching zone
		// shows "same" in those leagues.
		bool is_last_league = current_league.level == tournament.leagues_amount;
		
		string text = string.Empty;
		
		
		// If the top and bottom zones overlap, the top-zone branch wins because it is checked
		// first.
		if (actual_place <= tournament.first_places)
		{
			promote = is_last_league ? false : true;
			demote = false;
			same = is_last_league ? true : false;
		}
		else if (actual_place >= last_places_start)
		{
			promote = false;
			demote = is_first_league ? false : true;
			same = is_first_league ? true : false;
		}
		else
		{
			//If we are playing on the middle place..
			promote = false;
			demote = false;
			same = true;
		}
				
		// Each branch sets exactly one flag, so only one of these three texts is assigned.
		if (promote)	text = Localization.instance.Get("#league_change_text_up");
		if (demote)		text = Localization.instance.Get("#league_change_text_down");
		if (same)		text = Localization.instance.Get("#league_change_text_same");
		
		LeagueChangeTip.tipString = text;
		
		Place_TF.text = actual_place.ToString();
		League_Up.gameObject.SetActive(promote);
		League_Down.gameObject.SetActive(demote);
		League_Same.gameObject.SetActive(same);
	}

	private void SetFrameAndBG()
	{
		string spriteName = string.Empty;
		Color frameColor = Color.white;
		Color bgColor = Color.white;
		Color nameColor = Color.white;

		// Places 1 to 3 share the silver_frame sprite and differ only by tint; every other place
		// uses frame_small_2.
		switch (Data.position)
		{
		case 0:
			spriteName = "silver_frame";
			frameColor = MyUtil.GOLD_FRAME_COLOR;
			bgColor = MyUtil.GOLD_BG_COLOR;
			break;
		case 1:
			spriteName = "silver_frame";
			frameColor = MyUtil.SILVER_FRAME_COLOR;
			bgColor = MyUtil.SILVER_BG_COLOR;
			break;
		case 2:
			spriteName = "silver_frame";
			frameColor = MyUtil.BRONZE_FRAME_COLOR;
			bgColor = MyUtil.BRONZE_BG_COLOR;
			break;
		default:
			spriteName = "frame_small_2";
			frameColor = MyUtil.NORMAL_FRAME_COLOR;
			bgColor = MyUtil.NORMAL_BG_COLOR;
			break;
		}

		// The local player's row overrides the background and name colours but keeps the
		// place-based frame.
		if (Data.account_id == JalviRo.GetAccountId())
		{
			bgColor = MyUtil.THIS_PLAYER_BG_COLOR;
			nameColor = MyUtil.THIS_PLAYER_NAME_COLOR;
		}
		else
		{
			nameColor = MyUtil.NORMAL_NAME_COLOR;
		}

		Frame.spriteName = spriteName;
		Frame.color = frameColor;

		BG.color = bgColor;

		Player_Name_TF.color = nameColor;
	}

	private void InitReward()
	{
		TournamentData tournament = WindowScriptCore<TournamentWindow>.instance.CurrentTournament;
		LeagueServerData current_league = WindowScriptCore<TournamentWindow>.instance.PlayerLeague;
		int leagueNumber = WindowScriptCore<TournamentWindow>.instance.PlayerLeague.level;
		
		// The reward is looked up by the player's league level and this row's 0-based position.
		LevelReward reward = tournament.GetRewardByLeagueAndPlace(leagueNumber, Data.position);
		
		string rewardSprite = string.Empty;
		bool isMonsterShown = false;
		bool isSpriteShown = false;
		bool isAlreadyCollected = false;
		bool isRewardShown = false;
		
		RewardCount_TF.text = reward.quantity.ToString();
		// Monster, recipe and warlord recipe rewards are shown as a Monster widget; recipes show
		// the monster they produce.
		if (reward.Type == LevelReward.RewardType.MONSTER || 
		    reward.Type == LevelReward.RewardType.RECIPE ||
		    reward.Type == LevelReward.RewardType.WARLORD_RECIPE)
		{
			isMonsterShown = true;
			isSpriteShown = false;
			isRewardShown = false;
			
			MonsterData data = null;
			if (reward.Type == LevelReward.RewardType.MONSTER)
			{
				data = MonsterDataHelper.GetMonsterDataById(reward.GetMonsterId(), true);
				if (data != null)
				{
					// The grade label is written only for MONSTER rewards, and only when the
					// monster data is found.
					MonsterGrade_TF.text = "[grade_" + ((int)data.grade).ToString() + "]";
				}
			}
			else
			{
				data = MonsterDataHelper.GetMonsterDataById(reward.GetRecipedMonsterId(), true);
			}
			
			// If no data is found, Monster_Reward keeps whatever data it already had.
			if (data != null)
			{
				Monster_Reward.Data = data;
			}
		}
		else
		{
			isMonsterShown = false;
			isSpriteShown = true;
			isRewardShown = true;
			rewardSprite = reward.GetInterfaceSpriteByType();
		}
		
		// In a completed league both reward visuals are hidden and the collected marker is shown
		// instead. The count label is shown only for sprite rewards.
		isAlreadyCollected = current_league.completed;
		isMonsterShown = !current_league.completed && isMonsterShown;
		isSpriteShown = !current_league.completed && isSpriteShown;
		
		Monster_Reward.gameObject.SetActive(isMonsterShown);
		Reward_Sprite.gameObject.SetActive(isSpriteShown);
		RewardCollected_Sprite.gameObject.SetActive(isAlreadyCollected);
		RewardCount_TF.gameObject.SetActive(isRewardShown && !isAlreadyCollected);
		
		if (isSpriteShown)
		{
			Reward_Sprite.spriteName = rewardSprite;
			// MakePixelPerfect resets the scale to the sprite's native size; the width is then
			// scaled by the same ratio that restores the old height. Example: old height 40,
			// native 100x80, ratio 0.5, result 50x40.
			float height = Reward_Sprite.transform.localScale.y;
			Reward_Sprite.MakePixelPerfect();
			float ratio = height / Reward_Sprite.transform.localScale.y;
			Reward_Sprite.transform.localScale = new Vector3(Reward_Sprite.transform.localScale.x * ratio, height, 1f);
		}
	}

	private void InitAttackButton()
	{
		bool isPlayerInThisTile = Data.account_id == JalviRo.GetAccountId();
		//If and only if we dont have actual Quest tournament
		bool hasNoQuestTournament = TournamentsDataHelper.GetActualTournament(JalviRo.TournamentType.QUEST) == null;

		// The button is hidden on the player's own row and whenever a QUEST tournament is active.
		AttackButton.gameObject.SetActive(!isPlayerInThisTile && hasNoQuestTournament);
		SetAttackButtonEnabled(Data.CanAttack);

		if (isPlayerInThisTile)
		{
			// Only the player's own row stores its rating and the active tournament id in
			// achievements.
			UserDataStorage.achievements.TournamentPoints = Data.rating;
			UserDataStorage.achievements.LastPlayTournamentId = TournamentsDataHelper.GetActualTournamentId();
		}

		// The click handler is attached even when the button is hidden or greyed.
		ButtonEventListener.AddFunctionToButton(AttackButton.gameObject, OnAttackClick);
	}

	private void SetAttackButtonEnabled(bool _enabled)
	{
		// When CanAttack is false the button turns grey and shows the "defeated" text, while
		// staying clickable.
		UIButtonType _type = _enabled ? UIButtonType.REGULAR : UIButtonType.GREY;
		string _locText = _enabled ? "#tournament_element_button_attack" : "#tournament_element_button_defeated";
		MyUtil.SetUIButtonSprite(_type, AttackButton, Attack_TF);
		Attack_TF.text = Localization.instance.Get(_locText);
	}
	#endregion

	#region OnAttackClick
	private void OnAttackClick()
	{
		// Clicks on rows that cannot be attacked do nothing.
		if (Data.CanAttack)
		{
			if (WindowScriptCore<ChooseLevelWindow>.IsInstantiated())
			{
				ChooseLevelWindow.fromArmy = false;
			}

			// With no rage left, the rage window opens and receives Attack as its callback instead
			// of the attack starting now.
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

	void Attack()
	{
		// After the fade, the energy and rating windows are hidden and AttackFromTournament is set
		// before the wait-for-result window opens for this row's account.
		Common.VoidDelegate showWindow = delegate {
			WindowManager.HideWindow(WindowScriptCore<EnergyWindow>.NAME, true);
			RatingWindow.HideRatingWindow(true);
			JalviRo.AttackFromTournament = true;
			WaitForResultWindow.ShowWaitForResultWindow(Data.account_id);
		};
		
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(showWindow, 1f);
	}
	#endregion
}
