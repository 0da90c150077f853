/*
 * Fills and shows a window that reports the most recent tournament reward: the tournament and day
 * in the title, the old league and place, the reward item, and either the league movement or, on
 * the last day, the player's percentile. ShowTournamentRewardWindow checks that the map is the
 * only open window and no tutorial is visible, takes the last stored reward, shows the window and
 * calls Init. Init resolves the tournament from the payload's start date, writes the header texts,
 * then calls InitReward and InitLeagueTexts, which read curTournament. Pressing OK hides the
 * window, calls UserDataStorage.ApplyAllRemoteTournamentRewards, then opens the next pending
 * window or re-enables the UI.
 */
using UnityEngine;
using System;
using static Common;
using static JalviRo;
using System.Collections.Generic;

public class TournamentRewardWindow : WindowScriptCore<TournamentRewardWindow>
{
    // =====================================================================
    #region UI_Links

    private Transform _TopContainer;
    /// <summary>
    /// Every UI link in this region finds its child by path on first access and caches it in its
    /// backing field; if a path is missing, Find returns null and the chained GetComponent or
    /// gameObject access throws.
    /// </summary>
    private Transform TopContainer
    {
        get
        {
            if(_TopContainer == null)
            {
                _TopContainer = transform.Find("Top");
            }
            return _TopContainer;
        }
    }

    private UILabel _Title_TF;
    private UILabel Title_TF
    {
        get
        {
            if(_Title_TF == null)
            {
                // Depends on TopContainer, so the Top child must exist before any header label is
                // used.
                _Title_TF = TopContainer.Find("Title_TF").GetComponent<UILabel>();
            }
            return _Title_TF;
        }
    }

    private UILabel _Descr_TF;
    private UILabel Descr_TF
    {
        get
        {
            if (_Descr_TF == null)
            {
                _Descr_TF = TopContainer.Find("Descr_TF").GetComponent<UILabel>();
            }
            return _Descr_TF;
        }
    }

    private Transform _CenterContainer;
    private Transform CenterContainer
    {
        get
        {
            if (_CenterContainer == null)
            {
                _CenterContainer = transform.Find("Center");
            }
            return _CenterContainer;
        }
    }

    private UISprite _Reward_Sprite;
    private UISprite Reward_Sprite
    {
        get
        {
            if (_Reward_Sprite == null)
            {
                _Reward_Sprite = CenterContainer.Find("RewardContainer/Reward_Sprite").GetComponent<UISprite>();
            }
            return _Reward_Sprite;
        }
    }

    private Monster _Monster_Reward;
    private Monster Monster_Reward
    {
        get
        {
            if (_Monster_Reward == null)
            {
                _Monster_Reward = CenterContainer.Find("RewardContainer/Monster_Reward").GetComponent<Monster>();
            }
            return _Monster_Reward;
        }
    }

    private UILabel _MonsterGrade_TF;
    private UILabel MonsterGrade_TF
    {
        get
        {
            if(_MonsterGrade_TF == null)
            {
                // The grade label is looked up under the monster card itself, so it is shown and
                // hidden together with Monster_Reward.
                _MonsterGrade_TF = Monster_Reward.transform.Find("MonsterGrade_TF").GetComponent<UILabel>();
            }
            return _MonsterGrade_TF;
        }
    }

    private UILabel _RewardCount_TF;
    private UILabel RewardCount_TF
    {
        get
        {
            if (_RewardCount_TF == null)
            {
                _RewardCount_TF = CenterContainer.Find("RewardContainer/RewardCount_TF").GetComponent<UILabel>();
            }
            return _RewardCount_TF;
        }
    }

    private Transform _BottomContainer;
    private Transform BottomContainer
    {
        get
        {
            if (_BottomContainer == null)
            {
                _BottomContainer = transform.Find("Bottom");
            }
            return _BottomContainer;
        }
    }

    private UILabel _Place_TF;
    private UILabel Place_TF
    {
        get
        {
            if (_Place_TF == null)
            {
                _Place_TF = BottomContainer.Find("DescrContainer/Place/Place_TF").GetComponent<UILabel>();
            }
            return _Place_TF;
        }
    }

    private GameObject _OkButton;
    private GameObject OkButton
    {
        get
        {
            if (_OkButton == null)
            {
                _OkButton = BottomContainer.Find("OkButton").gameObject;
            }
            return _OkButton;
        }
    }
    
    private UILabel _OkButton_Label;
    private UILabel OkButton_Label
    {
        get
        {
            if(_OkButton_Label == null)
            {
                _OkButton_Label = OkButton.transform.Find("Ok_Label").GetComponent<UILabel>();
            }
            return _OkButton_Label;
        }
    }

    private UILabel _Lenta_TF;
    private UILabel Lenta_TF
    {
        get
        {
            if(_Lenta_TF == null)
            {
                _Lenta_TF = BottomContainer.Find("DescrContainer/Lenta_TF").GetComponent<UILabel>();
            }
            return _Lenta_TF;
        }
    }

    private Transform _League_Result;
    private Transform League_Result
    {
        get
        {
            if(_League_Result == null)
            {
                // Parent of League_TF and the four indicator sprites below; InitLeagueTexts shows
                // either the final sprite or one of the up, down or same sprites.
                _League_Result = BottomContainer.Find("DescrContainer/League_Result");
            }
            return _League_Result;
        }
    }

    private UILabel _League_TF;
    private UILabel League_TF
    {
        get
        {
            if(_League_TF == null)
            {
                _League_TF = League_Result.Find("League_TF").GetComponent<UILabel>();
            }
            return _League_TF;
        }
    }

    private UISprite _League_Down;
    private UISprite League_Down
    {
        get
        {
            if(_League_Down == null)
            {
                _League_Down = League_Result.Find("League_Down").GetComponent<UISprite>();
            }
            return _League_Down;
        }
    }

    private UISprite _League_Up;
    private UISprite League_Up
    {
        get
        {
            if(_League_Up == null)
            {
                _League_Up = League_Result.Find("League_Up").GetComponent<UISprite>();
            }
            return _League_Up;
        }
    }

    private UISprite _League_Same;
    private UISprite League_Same
    {
        get
        {
            if(_League_Same == null)
            {
                _League_Same = League_Result.Find("League_Same").GetComponent<UISprite>();
            }
            return _League_Same;
        }
    }

    private UISprite _Final_Sprite;
    private UISprite Final_Sprite
    {
        get
        {
            if(_Final_Sprite == null)
            {
                _Final_Sprite = League_Result.Find("Final_Sprite").GetComponent<UISprite>();
            }
            return _Final_Sprite;
        }
    }

    #endregion

    // =====================================================================
    #region Private_Vars

    private TournamentData curTournament;

    #endregion

    // =====================================================================
    private void Start()
    {
        // The click handler is attached once in Start, not in Init, so it is not added again each
        // time the window is refilled.
        ButtonEventListener.AddFunctionToButton(OkButton, OnOkButtonClick);
    }

    // =====================================================================
    public static void ShowTournamentRewardWindow()
    {
        // The window opens only when the map window is shown, exactly one window is counted as
        // open and no tutorial is visible; otherwise only a warning is logged.
        bool mapActive = WindowScriptCore<MapWindow>.IsInstantiatedAndShown();
        bool noOtherWindowOpen = (WindowManager.instance.openedCount == 1) && !TutorialListener.HasVisibleTutorials;

        if (mapActive && noOtherWindowOpen)
        {
            List<RemoteRewardData> tournament_rewards = UserDataStorage.GetTournamentRewards();
            // A null or empty list logs an error and returns before any window is shown.
            if(tournament_rewards == null || tournament_rewards.Count == 0)
            {
                Debug.LogError("tournament_rewards == null");
                return;
            }
            // Only the last reward in the list is displayed, even when several are stored.
            RemoteRewardData curTor_reward = tournament_rewards[tournament_rewards.Count - 1];
            WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
            WindowScriptCore<TournamentRewardWindow>.instance.Init(curTor_reward);
        }
        else
        {
            Debug.LogWarning("Cant Show "+NAME+". mapActive: "+mapActive+ ", noOtherWindowOpen: "+noOtherWindowOpen);
        }
    }

    // =====================================================================
    private void Init(RemoteRewardData tournament_reward)
    {
        TournamentRewardPayload pl = tournament_reward.GetTournamentRewardPayload();
        // tournament_dates is a comma-separated pair with the start date first; fewer than two
        // parts makes dates[1] throw.
        string[] dates = pl.tournament_dates.Split(',');

        DateTime date_start = MyUtil.ParseDateFromString(dates[0]);
        DateTime date_end = MyUtil.ParseDateFromString(dates[1]);

        // The tournament is matched by start date alone; if none matches, only an error is logged
        // and no text is set.
        curTournament = TournamentsDataHelper.GetTournamentByStartDate(date_start);

        if(curTournament != null)
        {
          
            // Clamps new_league to the league count so the league key built in InitLeagueTexts
            // stays within range, for example new_league 5 with leagues_amount 4 becomes 4; the
            // clamped value is written to pl.new_league.
            if(pl.new_league > curTournament.leagues_amount)
            {
                Debug.LogWarning("tor_payload.new_league == "+pl.new_league+", curTournament.leagues_amount == "+curTournament.leagues_amount);
                pl.new_league = curTournament.leagues_amount;
            }

            // The payload day is zero-based: day 6 becomes 7, and in a 7-day tournament that
            // equals GetTournamentTotalDays, so final is true and the final text key is used.
            int tournament_day = pl.tournament_day + 1;
            bool final = (tournament_day == curTournament.GetTournamentTotalDays());
            string tournamentName = curTournament.GetName();
            string dayStr = final ? "#tournament_reward_final" : "#tournament_reward_days";
            string daysEndedStr = Localization.instance.Get(dayStr).Replace("%val%", tournament_day.ToString());

            Title_TF.text = tournamentName+", "+daysEndedStr;

            // The key combines tournament id and old league, for example id 3 and league 2 give
            // "#tournament_3_league_2"; the place is shown one-based, so position 0 is displayed
            // as 1.
            string oldLeagueStr = Localization.instance.Get("#tournament_" + curTournament.id + "_league_" + pl.old_league);
            string placeStr = Localization.instance.Get("#tournament_league_place").Replace("%val%", (pl.position_in_league + 1).ToString());

            Descr_TF.text = oldLeagueStr + ", "+placeStr;
            
            InitReward(tournament_reward.reward);

            // The final flag is passed on so InitLeagueTexts shows the percentile instead of the
            // league movement on the last day.
            InitLeagueTexts(pl.old_league, pl.new_league, pl.position_in_league, curTournament.id, final);
           
            OkButton_Label.text = Localization.instance.Get("#tournament_reward_ok_label");
        }
        else
        {
            Debug.LogError("No tournament is foun for dates: "+pl.tournament_dates);
        }
    }

    // =====================================================================
    private void InitReward(LevelReward reward)
    {  
        string sprite = string.Empty;
        bool monster = false;

        // The quantity text is always written, but it is only visible for non-monster rewards
        // because the monster branch hides it.
        RewardCount_TF.text = reward.quantity.ToString();

        // Monster, recipe and warlord recipe rewards are all shown as a monster card; a monster
        // reward uses GetMonsterId and both recipe types use GetRecipedMonsterId.
        if (reward.Type == LevelReward.RewardType.MONSTER || reward.Type == LevelReward.RewardType.RECIPE || reward.Type == LevelReward.RewardType.WARLORD_RECIPE)
        {
            // Show monster
            monster = true;
            MonsterData data = null;

            if (reward.Type == LevelReward.RewardType.MONSTER)
            {
                data = MonsterDataHelper.GetMonsterDataById(reward.GetMonsterId(), true);
            }
            else
            {
                data = MonsterDataHelper.GetMonsterDataById(reward.GetRecipedMonsterId(), true);
            }

            // Data, image and grade label are set only when a monster is found for the id.
            if (data != null)
            {
                Monster_Reward.Data = data;
                sprite = data.image;

                // The grade enum is written as its integer inside the tag, for example grade 3
                // gives "[grade_3]".
                MonsterGrade_TF.text = "[grade_"+((int)data.grade)+"]";
            }

            RewardCount_TF.gameObject.SetActive(false);
        }
        else
        {
            monster = false;
            sprite = reward.GetInterfaceSpriteByType();
            RewardCount_TF.gameObject.SetActive(true);
        }
        // Exactly one of the monster card and the plain sprite is active after this step.
        Monster_Reward.gameObject.SetActive(monster);
        Reward_Sprite.gameObject.SetActive(!monster);
        if (!monster)
        {
            Reward_Sprite.spriteName = sprite;

            // prevXScale holds the current y scale; whatever scale MakePixelPerfect leaves, the
            // height is restored to it and the width is scaled by the same ratio, so the height
            // stays fixed and the aspect ratio comes from the new sprite. Example: prevXScale 100
            // and a resulting scale of (50, 80) give ratio 1.25 and a final scale of (62.5, 100,
            // 1).
            float prevXScale = Reward_Sprite.transform.localScale.y;
            Reward_Sprite.MakePixelPerfect();
            float ratio = prevXScale / Reward_Sprite.transform.localScale.y;
            Reward_Sprite.transform.localScale = new Vector3(Reward_Sprite.transform.localScale.x * ratio, prevXScale, 1.0f);
        }

        
    }

    // =====================================================================
    private void InitLeagueTexts(int old_league, int new_league, int position, int tournament_id, bool final)
    {
        bool up = false;
        bool down = false;
        bool same = false;
        bool final_bool = false;
        string upperText = string.Empty;
        string lowerText = string.Empty;

        // On the final day, the league arrows stay off and the upper text shows the player's
        // standing from curTournament.GetPlaceProcentile.
        if (final)
        {
            final_bool = true;
            lowerText = Localization.instance.Get("#final_league_result");
            float procent = curTournament.GetPlaceProcentile(position, old_league);
            // A percentile of exactly 0 selects the first-place text instead of a percentage.
            if (procent == 0.0f)
            {
                upperText = Localization.instance.Get("#player_top_place_first");
            }
            else
            {
                // Tiny values are raised to 0.01 so the shown figure is never below 1; for example
                // 0.004 becomes 0.01 and is passed to FloatToStr as 1 before "%" is appended.
                procent = Math.Max(procent, 0.01f);
                string procentStr = MyUtil.FloatToStr(procent * 100f) + "%";
                upperText = Localization.instance.Get("#player_top_place_procentile").Replace("%val%", procentStr);
            }
        }
        else
        {
            final_bool = false;
            // On other days, the upper text names the new league, which Init has already clamped
            // to the league count.
            upperText = Localization.instance.Get("#tournament_" + tournament_id + "_league_" + new_league);
            lowerText = Localization.instance.Get("#today_league_result");

            // The arrow is chosen by comparing league numbers: a higher new_league turns on the up
            // sprite, a lower one the down sprite, and an equal one the same sprite.
            if (new_league > old_league)
            {
                up = true;
                down = false;
                same = false;
            }
            else if (new_league < old_league)
            {
                up = false;
                down = true;
                same = false;
            }
            else
            {
                up = false;
                down = false;
                same = true;
            }
        }

        // All four sprites are set on every call, so indicators left over from an earlier Init are
        // switched off.
        League_Up.gameObject.SetActive(up);
        League_Down.gameObject.SetActive(down);
        League_Same.gameObject.SetActive(same);

        Final_Sprite.gameObject.SetActive(final_bool);
        
        League_TF.text = upperText;
        Lenta_TF.text = lowerText;
    }

    // =====================================================================
    private void OnOkButtonClick()
    {
        // The show methods in this document require exactly one open window, so this window is
        // hidden before the next one is chosen.
        WindowManager.HideWindow(NAME, true);
        UserDataStorage.ApplyAllRemoteTournamentRewards();
        CheckForWindowsToShowAfter();
    }

    // =====================================================================
    private void CheckForWindowsToShowAfter()
    {
        // With a server, the follow-ups are tried in order: an available tournament, then the
        // daily reward, then the bundle check, and only the first that applies runs; without a
        // server, buttons and tutorials are re-enabled instead.
        if(GameSettings.USE_SERVER)
        {
            if (UserDataStorage.HasAvailableTournament(TournamentType.NO))
            {
                TournamentWindow.ShowTournamentWindow();
            }
            else if(UserDataStorage.HasDailyReward())
            {
                WindowScriptCore<DailyRewardWindow>.instance.ShowDailyReward(false);
            }
            else
            {
                WindowManager.CheckShouldBundleShow();
            }
        }
        else
        {
            WindowManager.EnableAllButtonsAndTutors();
        }
    }
}
