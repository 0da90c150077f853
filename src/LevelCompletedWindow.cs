/*
 * Drives the end-of-battle screen for both outcomes. ShowLevelDefeat plays a timed defeat header
 * and counts down a resurrect offer in a coroutine; if the countdown runs out, navigation buttons
 * replace the offer. ShowLevelCompleted handles two cases. For the first level it hands straight
 * over to a scene change. Otherwise it waits two seconds, plays the victory header and lists
 * rewards, which are built locally in single player or taken from the server in multiplayer
 * through a static two-flag handshake. The OK button then works in two stages: the first shows
 * monster experience progress, the second runs InitHandlers' chain of reward, level-up, chest and
 * capture windows before GoToMap. UI parts are found lazily by child path and cached, and most
 * timings are fractions of HEADER_TWEEN_TIME.
 */
using UnityEngine;

using Holoville.HOTween;
using System;
using System.Linq;
using Holoville.HOTween.Core;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// The generic base is given this class itself, and it supplies the instance, NAME and
/// IsInstantiatedAndShown members used throughout, plus the Show and Hide overridden at the end.
/// </summary>
public class LevelCompletedWindow : WindowScriptCore<LevelCompletedWindow>
{

    /// <summary>
    /// Base duration in seconds for the header animations. Most delays and lengths below are
    /// fractions of it, so 1/8 is 0.1875 s, 1/4 is 0.375 s and 3/4 is 1.125 s.
    /// </summary>
    private static readonly float HEADER_TWEEN_TIME = 1.5F;
    /// <summary>
    /// Horizontal spacing between monster progress cards. ShowMonsterProgress also divides the
    /// usable world width by it to get how many cards fit on one page.
    /// </summary>
    private static readonly float MONSTER_GAP = 120F;
    /// <summary>
    /// Offset from the resting sword position where the left victory sword starts. The tween then
    /// overshoots to the resting position minus 1.2 times this offset before settling, so the sword
    /// goes rest + (-80, 77) to rest + (96, -92.4) and back to rest.
    /// </summary>
    private static readonly Vector3 LEFT_SWORD_SHIFT = new Vector3(-80F, 77F, 0F);
    /// <summary>
    /// Mirror of the left offset for the right sword. The right sword follows the same start,
    /// overshoot and settle pattern, only later.
    /// </summary>
    private static readonly Vector3 RIGHT_SWORD_SHIFT = new Vector3(80F, 77F, 0F);
    /// <summary>
    /// Countdown start for the resurrect offer. The counter shows this value plus one, so 4
    /// displays 5, 4, 3, 2, 1 for 0.7 s each, and the offer lapses after about 3.5 s unless the
    /// countdown is paused.
    /// </summary>
    private static readonly int RESURRECT_TIMER = 4;
    /// <summary>
    /// Static handshake between server rewards and the screen. This flag says
    /// RecieveExternalVictoryRewards has stored rewards; the next one says the victory contents are
    /// ready. Whichever becomes true second triggers ShowRecievedFromServerRewards, which clears
    /// both.
    /// </summary>
    private static bool ServerRewardsRecieved = false;
    private static bool CanShowRecievedRewards = false;

    /// <summary>
    /// Set to false by ShowLevelDefeat and to true by ShowLevelCompleted, so it holds the outcome
    /// shown last.
    /// </summary>
    public static bool LevelIsCompleted = true;

    /// <summary>
    /// Cleared when InitHandlers runs. In single player the second OK handler recomputes it from
    /// whether the level is recorded as completed, and ShowCaptureMonsters reads it to choose which
    /// completion statistics to send.
    /// </summary>
    public static bool levelCompletedFirstTime = true;
    private static GameObject _MonsterPref;
    /// <summary>
    /// Prefab for one monster progress card. It is loaded from Resources on first use and, being
    /// static, is shared by every instance.
    /// </summary>
    private static GameObject MonsterPref
    {
        get
        {
            if (_MonsterPref == null)
            {
                _MonsterPref = (GameObject)Resources.Load("Prefabs/LevelCompletedMonster");
            }
            return _MonsterPref;
        }
    }

    private UISprite _top_fade;
    /// <summary>
    /// The getters below follow this pattern: find a child by path on first use and cache it.
    /// Unity's overloaded == null also treats a destroyed component as null, so a destroyed child
    /// is searched for again.
    /// </summary>
    private UISprite top_fade
    {
        get
        {
            if (_top_fade == null)
            {
                _top_fade = transform.Find("top_fade").GetComponent<UISprite>();
            }
            return _top_fade;
        }
    }

    private UISprite _bot_fade;
    private UISprite bot_fade
    {
        get
        {
            if (_bot_fade == null)
            {
                _bot_fade = transform.Find("bot_fade").GetComponent<UISprite>();
            }
            return _bot_fade;
        }
    }

    private UILabel _levelName;
    private UILabel levelName
    {
        get
        {
            if (_levelName == null)
            {
                _levelName = transform.Find("LevelName").GetComponent<UILabel>();
            }
            return _levelName;
        }
    }

    private GameObject _Victory;
    private GameObject Victory
    {
        get
        {
            if (_Victory == null)
            {
                _Victory = transform.Find("Victory").gameObject;
            }
            return _Victory;
        }
    }

    /// <summary>
    /// Resting scale of the victory title, recorded the first time Victory_Title_TF is read. Each
    /// Normal/Pos/Scale field beside a getter is only valid after that getter has run once, and the
    /// reset code reads the getter before or in the same statement as the field.
    /// </summary>
    private Vector3 Victory_titleNormalScale;
    private UILabel _Victory_Title_TF;
    private UILabel Victory_Title_TF
    {
        get
        {
            if (_Victory_Title_TF == null)
            {
                _Victory_Title_TF = transform.Find("Victory/Title_TF").GetComponent<UILabel>();
                Victory_titleNormalScale = _Victory_Title_TF.transform.localScale;
            }
            return _Victory_Title_TF;
        }
    }

    private Vector3 Victory_lentaNormalScale;
    private UISprite _Victory_Lenta;
    private UISprite Victory_Lenta
    {
        get
        {
            if (_Victory_Lenta == null)
            {
                _Victory_Lenta = transform.Find("Victory/lenta").GetComponent<UISprite>();
                Victory_lentaNormalScale = _Victory_Lenta.transform.localScale;
            }
            return _Victory_Lenta;
        }
    }

    private Vector3 Victory_PVPTitleNormalScale;
    private UILabel _Victory_PvPStrikes_TF;
    private UILabel Victory_PvPStrikes_TF
    {
        get
        {
            if (_Victory_PvPStrikes_TF == null)
            {
                _Victory_PvPStrikes_TF = transform.Find("Victory/PvPStrikes_TF").GetComponent<UILabel>();
                Victory_PVPTitleNormalScale = _Victory_PvPStrikes_TF.transform.localScale;
            }
            return _Victory_PvPStrikes_TF;
        }
    }
    
    private Vector3 Victory_titleBGNormalScale;
    private UISprite _Victory_Title_BG;
    private UISprite Victory_Title_BG
    {
        get
        {
            if (_Victory_Title_BG == null)
            {
                _Victory_Title_BG = transform.Find("Victory/title_bg").GetComponent<UISprite>();
                Victory_titleBGNormalScale = _Victory_Title_BG.transform.localScale;
            }
            return _Victory_Title_BG;
        }
    }

    private GameObject _Victory_okButton;
    private GameObject Victory_okButton
    {
        get
        {
            if (_Victory_okButton == null)
            {
                _Victory_okButton = transform.Find("Victory/OkButton").gameObject;
            }
            return _Victory_okButton;
        }
    }
    
    private Transform _Victory_Rewards;
    private Transform Victory_Rewards
    {
        get
        {
            if (_Victory_Rewards == null)
            {
                _Victory_Rewards = transform.Find("Victory/Rewards");
            }
            return _Victory_Rewards;
        }
    }

    /// <summary>
    /// One field shared by both sword getters. Each getter writes its own sword's starting position
    /// on its first read, so the getter resolved last wins and both swords are placed relative to
    /// that single value.
    /// </summary>
    private Vector3 Victory_normalSwordPosition;
    private Transform _Victory_Sword_Left;
    private Transform Victory_Sword_Left
    {
        get
        {
            if (_Victory_Sword_Left == null)
            {
                _Victory_Sword_Left = transform.Find("Victory/sword_2");
                Victory_normalSwordPosition = _Victory_Sword_Left.localPosition;
            }
            return _Victory_Sword_Left;
        }
    }

    /// <summary>
    /// Not cached: each read calls GetComponent on the sword transform.
    /// </summary>
    private UISprite Victory_Sword_LeftSprite
    {
        get
        {
            return Victory_Sword_Left.GetComponent<UISprite>();
        }
    }

    private Transform _Victory_Sword_Right;
    private Transform Victory_Sword_Right
    {
        get
        {
            if (_Victory_Sword_Right == null)
            {
                _Victory_Sword_Right = transform.Find("Victory/sword_1");
                Victory_normalSwordPosition = _Victory_Sword_Right.localPosition;
            }
            return _Victory_Sword_Right;
        }
    }

    private UISprite Victory_Sword_RightSprite
    {
        get
        {
            return Victory_Sword_Right.GetComponent<UISprite>();
        }
    }

    private Vector3 Victory_ShieldNormalScale;
    private Transform _Victory_Shield;
    private Transform Victory_Shield
    {
        get
        {
            if (_Victory_Shield == null)
            {
                _Victory_Shield = transform.Find("Victory/shield");
                Victory_ShieldNormalScale = _Victory_Shield.localScale;
            }
            return _Victory_Shield;
        }
    }

    private UISprite Victory_ShieldSprite
    {
        get
        {
            return Victory_Shield.GetComponent<UISprite>();
        }
    }

    private Transform _Victory_Rewards_TF;
    /// <summary>
    /// Holds the transform; the UILabel on it is fetched by Victory_RewardsLabel on every read.
    /// </summary>
    private Transform Victory_Rewards_TF
    {
        get
        {
            if (_Victory_Rewards_TF == null)
            {
                _Victory_Rewards_TF = transform.Find("Victory/Rewards_TF");
            }
            return _Victory_Rewards_TF;
        }
    }

    private UILabel Victory_RewardsLabel
    {
        get
        {
            return Victory_Rewards_TF.GetComponent<UILabel>();
        }
    }

    private Vector3 Hard_TF_NormalScale;
    private Transform _Hard_TF;
    private Transform Hard_TF
    {
        get
        {
            if (_Hard_TF == null)
            {
                _Hard_TF = transform.Find("Victory/Hard_TF");
                Hard_TF_NormalScale = _Hard_TF.localScale;
            }
            return _Hard_TF;
        }
    }

    private UILabel Hard_TF_Sprite
    {
        get
        {
            return Hard_TF.GetComponent<UILabel>();
        }
    }

    private UILabel _Victory_WaitingForRewardsLabel;
    private UILabel Victory_WaitingForRewardsLabel
    {
        get
        {
            // Status text that pulses in multiplayer while the server rewards have not arrived.
            // Its active state also ends that pulse loop.
            if (_Victory_WaitingForRewardsLabel == null) { _Victory_WaitingForRewardsLabel = transform.Find("Victory/WaitForRewards_TF").GetComponent<UILabel>(); }
            return _Victory_WaitingForRewardsLabel;
        }
    }



    private UILabel _NoRewards_TF;
    /// <summary>
    /// Shown in multiplayer when no win rewards came back, or with training text in free matches.
    /// </summary>
    private UILabel NoRewards_TF
    {
        get
        {
            if (_NoRewards_TF == null) { _NoRewards_TF = transform.Find("Victory/NoRewards_TF").GetComponent<UILabel>(); }
            return _NoRewards_TF;
        }
    }

    private Transform _Victory_Monsters;
    private Transform Victory_Monsters
    {
        get
        {
            if (_Victory_Monsters == null)
            {
                _Victory_Monsters = transform.Find("Victory/Monsters");
            }
            return _Victory_Monsters;
        }
    }

    private GameObject _victoryMonstersTicket;
    private GameObject victoryMonstersTicket
    {
        get
        {
            // Uses ??, which checks only for a true null reference and not Unity's
            // destroyed-object null, so once cached the container is never searched for again.
            return _victoryMonstersTicket ?? (_victoryMonstersTicket = transform.Find("Victory/MonstersTicketContainer").gameObject);
        }
    }

    private UISprite _victoryMonstersTicketLock;
    private UISprite victoryMonstersTicketLock
    {
        get
        {
            // Searched for under the ticket container rather than under the window root.
            return _victoryMonstersTicketLock ?? (_victoryMonstersTicketLock = victoryMonstersTicket.transform.Find("MonstersTicketLock").GetComponent<UISprite>());
        }
    }

    private UILabel _victoryMonstersTicketLabel;
    private UILabel victoryMonstersTicketLabel
    {
        get
        {
            return _victoryMonstersTicketLabel ?? (_victoryMonstersTicketLabel = victoryMonstersTicket.transform.Find("MonstersTicketLabel").GetComponent<UILabel>());
        }
    }

    private GameObject _Victory_Monsters_arrowLeft;
    private GameObject Victory_Monsters_arrowLeft
    {
        get
        {
            if (_Victory_Monsters_arrowLeft == null)
            {
                // The arrows are nested one level inside their own parent objects, and only these
                // inner objects are switched on and off for paging.
                _Victory_Monsters_arrowLeft = transform.Find("Victory/MonsterArrowLeft/ArrowLeft").gameObject;
            }
            return _Victory_Monsters_arrowLeft;
        }
    }

    private GameObject _Victory_Monsters_arrowRight;
    private GameObject Victory_Monsters_arrowRight
    {
        get
        {
            if (_Victory_Monsters_arrowRight == null)
            {
                _Victory_Monsters_arrowRight = transform.Find("Victory/MonsterArrowRight/ArrowRight").gameObject;
            }
            return _Victory_Monsters_arrowRight;
        }
    }

    private TabButton _RatingButton;
    /// <summary>
    /// Bound to OnRatingButtonClicked in Start, but InitRatingText deactivates it on every call.
    /// </summary>
    private TabButton RatingButton
    {
        get
        {
            if (_RatingButton == null)
            {
                _RatingButton = transform.Find("Victory/RatingButton").GetComponent<TabButton>();
            }
            return _RatingButton;
        }
    }
    
    private UILabel _RatingText_TF;
    private UILabel RatingText_TF
    {
        get
        {
            if (_RatingText_TF == null)
            {
                _RatingText_TF = transform.Find("Victory/RatingButton/Text_TF").GetComponent<UILabel>();
            }
            return _RatingText_TF;
        }
    }

    private GameObject _Defeat;
    /// <summary>
    /// Root of the defeat layout. The Victory root is toggled opposite to it whenever either
    /// outcome is shown.
    /// </summary>
    private GameObject Defeat
    {
        get
        {
            if (_Defeat == null)
            {
                _Defeat = transform.Find("Defeat").gameObject;
            }
            return _Defeat;
        }
    }

    /// <summary>
    /// Gate for the resurrect countdown. StopEnumerator clears it to pause; ContinueEnumerator and
    /// ShowLevelDefeat set it again. Once the coroutine wakes and finds it false, it stops without
    /// decrementing and without calling OnDefeatResurrectTimer.
    /// </summary>
    private bool countResurrect = true;

    private UILabel _Defeat_Counter_TF;
    private UILabel Defeat_Counter_TF
    {
        get
        {
            if (_Defeat_Counter_TF == null)
            {
                _Defeat_Counter_TF = transform.Find("Defeat/Counter_TF").GetComponent<UILabel>();
            }
            return _Defeat_Counter_TF;
        }
    }

    private Vector3 Defeat_shieldNormalSize;
    private UISprite _Defeat_Shield;
    /// <summary>
    /// Its recorded normal size is the target of the shield bounce in ShowLevelDefeat, so the
    /// getter must be read before the starting scale is set.
    /// </summary>
    private UISprite Defeat_Shield
    {
        get
        {
            if (_Defeat_Shield == null)
            {
                _Defeat_Shield = transform.Find("Defeat/shield").GetComponent<UISprite>();
                Defeat_shieldNormalSize = _Defeat_Shield.transform.localScale;
            }
            return _Defeat_Shield;
        }
    }

    private Vector3 Defeat_Arrow_Top_Pos;
    private UISprite _Defeat_Arrow_Top;
    /// <summary>
    /// Recorded resting position of the top arrow. The defeat animation starts the arrow at a fixed
    /// offscreen point and tweens it back here.
    /// </summary>
    private UISprite Defeat_Arrow_Top
    {
        get
        {
            if (_Defeat_Arrow_Top == null)
            {
                _Defeat_Arrow_Top = transform.Find("Defeat/strela_2").GetComponent<UISprite>();
                Defeat_Arrow_Top_Pos = _Defeat_Arrow_Top.transform.localPosition;
            }
            return _Defeat_Arrow_Top;
        }
    }

    private Vector3 Defeat_Arrow_Bot_Pos;
    private UISprite _Defeat_Arrow_Bot;
    private UISprite Defeat_Arrow_Bot
    {
        get
        {
            if (_Defeat_Arrow_Bot == null)
            {
                _Defeat_Arrow_Bot = transform.Find("Defeat/strela_1").GetComponent<UISprite>();
                Defeat_Arrow_Bot_Pos = _Defeat_Arrow_Bot.transform.localPosition;
            }
            return _Defeat_Arrow_Bot;
        }
    }

    private Vector3 Defeat_TitleBGScale;
    private UISprite _Defeat_TitleBG;
    private UISprite Defeat_TitleBG
    {
        get
        {
            if (_Defeat_TitleBG == null)
            {
                _Defeat_TitleBG = transform.Find("Defeat/title_bg").GetComponent<UISprite>();
                Defeat_TitleBGScale = _Defeat_TitleBG.transform.localScale;
            }
            return _Defeat_TitleBG;
        }
    }

    private Vector3 Defeat_TitleTFScale;
    private UILabel _Defeat_TitleTF;
    private UILabel Defeat_TitleTF
    {
        get
        {
            if (_Defeat_TitleTF == null)
            {
                _Defeat_TitleTF = transform.Find("Defeat/Title_TF").GetComponent<UILabel>();
                Defeat_TitleTFScale = _Defeat_TitleTF.transform.localScale;
            }
            return _Defeat_TitleTF;
        }
    }

    private Vector3 Defeat_LentaScale;
    private UISprite _Defeat_Lenta;
    private UISprite Defeat_Lenta
    {
        get
        {
            if (_Defeat_Lenta == null)
            {
                _Defeat_Lenta = transform.Find("Defeat/lenta").GetComponent<UISprite>();
                Defeat_LentaScale = _Defeat_Lenta.transform.localScale;
            }
            return _Defeat_Lenta;
        }
    }

    private GameObject _Defeat_Resurrect;
    /// <summary>
    /// Container for the resurrect offer. Its UIPanel alpha fades the whole offer in and out as
    /// one.
    /// </summary>
    private GameObject Defeat_Resurrect
    {
        get
        {
            if (_Defeat_Resurrect == null)
            {
                _Defeat_Resurrect = transform.Find("Defeat/Item").gameObject;
            }
            return _Defeat_Resurrect;
        }
    }

    private GameObject _Defeat_ResurrectButton;
    private GameObject Defeat_ResurrectButton
    {
        get
        {
            if (_Defeat_ResurrectButton == null)
            {
                _Defeat_ResurrectButton = Defeat_Resurrect.transform.Find("Button").gameObject;
            }
            return _Defeat_ResurrectButton;
        }
    }

    private UILabel _Defeat_ResurrectButtonLabel;
    private UILabel Defeat_ResurrectButtonLabel
    {
        get
        {
            if (_Defeat_ResurrectButtonLabel == null)
            {
                _Defeat_ResurrectButtonLabel = Defeat_ResurrectButton.transform.Find("Label").GetComponent<UILabel>();
            }
            return _Defeat_ResurrectButtonLabel;
        }
    }

    private UISprite _Defeat_ResurrectIcon;
    private UISprite Defeat_ResurrectIcon
    {
        get
        {
            if (_Defeat_ResurrectIcon == null)
            {
                _Defeat_ResurrectIcon = Defeat_Resurrect.transform.Find("ItemImage").GetComponent<UISprite>();
            }
            return _Defeat_ResurrectIcon;
        }
    }
    
    private UILabel _Defeat_ResurrectCount;
    private UILabel Defeat_ResurrectCount
    {
        get
        {
            if (_Defeat_ResurrectCount == null)
            {
                _Defeat_ResurrectCount = Defeat_Resurrect.transform.Find("ItemCount_TF").GetComponent<UILabel>();
            }
            return _Defeat_ResurrectCount;
        }
    }

    private GameObject _defeatClose;
    private GameObject defeatClose
    {
        get
        {
            if (_defeatClose == null)
            {
                _defeatClose = transform.Find("Defeat/TopRight/OkButton").gameObject;
            }
            return _defeatClose;
        }
    }

    private UIPanel _defeatButtonPanel;
    /// <summary>
    /// UIPanel whose alpha shows or hides all defeat navigation buttons together. It stays at 0
    /// until the countdown lapses.
    /// </summary>
    private UIPanel defeatButtonPanel
    {
        get
        {
            if (_defeatButtonPanel == null) { _defeatButtonPanel = transform.Find("Defeat/ButtonContainer").GetComponent<UIPanel>(); }
            return _defeatButtonPanel;
        }
    }

    private GameObject _summonButton;
    /// <summary>
    /// The summon, evolve, fuse and quest buttons only get handlers in OnDefeatResurrectTimer,
    /// after the resurrect offer has lapsed.
    /// </summary>
    private GameObject summonButton
    {
        get
        {
            if (_summonButton == null) { _summonButton = transform.Find("Defeat/ButtonContainer/SummonButton/Button").gameObject; }
            return _summonButton;
        }
    }

    private GameObject _evolveButton;
    private GameObject evolveButton
    {
        get
        {
            if (_evolveButton == null) { _evolveButton = transform.Find("Defeat/ButtonContainer/EvolveButton/Button").gameObject; }
            return _evolveButton;
        }
    }

    private GameObject _fuseButton;
    private GameObject fuseButton
    {
        get
        {
            if (_fuseButton == null) { _fuseButton = transform.Find("Defeat/ButtonContainer/FuseButton/Button").gameObject; }
            return _fuseButton;
        }
    }

    private GameObject _Defeat_okButton = null;
    private GameObject Defeat_okButton
    {
        get
        {
            if (_Defeat_okButton == null)
            {
                _Defeat_okButton = transform.Find("Defeat/OkButton").gameObject;
            }
            return _Defeat_okButton;
        }
    }

    private UILabel _fuseButtonLabel;
    private UILabel fuseButtonLabel
    {
        get
        {
            if (_fuseButtonLabel == null) { _fuseButtonLabel = transform.Find("Defeat/ButtonContainer/FuseButton/Button/Label").GetComponent<UILabel>(); }
            return _fuseButtonLabel;
        }
    }

    private GameObject _questButton;
    private GameObject questButton
    {
        get
        {
            if (_questButton == null) { _questButton = transform.Find("Defeat/ButtonContainer/QuestButton/Button").gameObject; }
            return _questButton;
        }
    }

    private UILabel _questButtonLabel;
    private UILabel questButtonLabel
    {
        get
        {
            if (_questButtonLabel == null) { _questButtonLabel = transform.Find("Defeat/ButtonContainer/QuestButton/Button/Label").GetComponent<UILabel>(); }
            return _questButtonLabel;
        }
    }

    private GameObject _GuildResContainner;
    /// <summary>
    /// Shows guild contribution and influence gains on victory. ShowLevelCompleted sets its active
    /// state and fills it on every call.
    /// </summary>
    private GameObject GuildResContainner
    {
        get
        {
            if (_GuildResContainner == null) { _GuildResContainner = transform.Find("Victory/GuildResContainer").gameObject; }
            return _GuildResContainner;
        }
    }   

    private UILabel _Contribution_TF;
    private UILabel Contribution_TF
    {
        get
        {
            if (_Contribution_TF == null)
            {
                _Contribution_TF = GuildResContainner.transform.Find("Contribution/Count_TF").GetComponent<UILabel>();
            }
            return _Contribution_TF;
        }
    }  
    
    private UILabel _Influence_TF;
    private UILabel Influence_TF
    {
        get
        {
            if (_Influence_TF == null)
            {
                _Influence_TF = GuildResContainner.transform.Find("Influence/Count_TF").GetComponent<UILabel>();
            }
            return _Influence_TF;
        }
    }

    private GameObject _GuildBossRaidContainer;
    /// <summary>
    /// Sits at the window root, not under Victory or Defeat. Because of that, both show methods set
    /// its active state explicitly.
    /// </summary>
    private GameObject GuildBossRaidContainer
    {
        get
        {
            if (_GuildBossRaidContainer == null) { _GuildBossRaidContainer = transform.Find("GuildBossRaidContainer").gameObject; }
            return _GuildBossRaidContainer;
        }
    }
    private UILabel _BossDamage_TF;
    private UILabel BossDamage_TF
    {
        get
        {
            if (_BossDamage_TF == null)
            {
                _BossDamage_TF = GuildBossRaidContainer.transform.Find("Damage_TF").GetComponent<UILabel>();
            }
            return _BossDamage_TF;
        }
    }

    /// <summary>
    /// Server rewards held until the screen can show them. AllRewards keeps the last shown set so
    /// the second OK handler can pick out the strike rewards.
    /// </summary>
    private List<LevelReward> RecievedAndWaitingRewards;
    private List<LevelReward> AllRewards;

    /// <summary>
    /// Binds the two buttons whose handlers do not depend on the current showing. The resurrect,
    /// navigation and OK handlers are bound as each phase starts.
    /// </summary>
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(RatingButton.gameObject, OnRatingButtonClicked);
        ButtonEventListener.AddFunctionToButton(Defeat_okButton, OnDefeatOkClick);
    }

    /// <summary>
    /// Cleared once the victory header snaps to its final state, and set again by FakeOkButton.
    /// </summary>
    public bool FakeLevelFinishedShowed = true;

    /// <summary>
    /// Acts only while the victory OK button is active. It fires two fake clicks, matching the two
    /// handlers InitHandlers binds to that button in turn.
    /// </summary>
    public void FakeOkButton()
    {
        if (Victory_okButton.activeSelf)
        {
            Victory_okButton.GetComponent<ButtonListener>().FakeClick();
            Victory_okButton.GetComponent<ButtonListener>().FakeClick();
            FakeLevelFinishedShowed = true;
        }
    }

    /// <summary>
    /// Remaining countdown steps. The value survives pauses, so ContinueEnumerator resumes from
    /// where StopEnumerator left it.
    /// </summary>
    private int defeat_resurrect_timer;
    /// <summary>
    /// Set by OnResurrectUsed so that the end of the countdown does not fall through into
    /// OnDefeatResurrectTimer.
    /// </summary>
    private bool resurrectUsed = false;

    private ItemData resurrect_data;

    /// <summary>
    /// When the victory contents were reset. AnimateRewards subtracts the time elapsed since then
    /// from the header length, so rewards that arrive late do not wait out the whole header again.
    /// </summary>
    private DateTime timestamp;
    /// <summary>
    /// Set when the second OK stage starts so that monster cards stop opening MonsterInfoWindow. It
    /// is cleared on each ShowLevelCompleted.
    /// </summary>
    private bool infoBlocked;
    /// <summary>
    /// True from ShowLevelCompleted until the chest step begins in InitHandlers.
    /// </summary>
    public bool isLevelFinishedShowing;
    /// <summary>
    /// Index of the monster progress page on screen, moved by the arrow handlers in
    /// ShowMonsterProgress.
    /// </summary>
    private int curMonsterPage;

    /// <summary>
    /// Shows the defeat variant. It freezes battle input, then picks between a guild boss raid
    /// layout (damage dealt plus an OK button) and the normal layout (resurrect offer with
    /// countdown, level name and hidden navigation buttons). Every header element is reset to a
    /// hidden, oversized or offset start and tweened in over 1.5 s. Outside boss raids, the
    /// counter's fade-in finishing at 1.5 s starts the countdown.
    /// </summary>
    public void ShowLevelDefeat()
    {
        bool inBossRaid = UserDataStorage.InGuildRaidBossLevel;

        FieldHighlightController.armyTilesHighlihgted = false;
        WindowScriptCore<BattlefieldWindow>.instance.SetBattlePanelEnabled(false);
        // Resets the per-defeat state so that a paused or finished countdown, or a resurrect, from
        // an earlier showing does not carry over.
        countResurrect = true;
        ChooseLevelWindow.wasShownAfterLevel = false;
        LevelIsCompleted = false;
        resurrectUsed = false;
        SetDepthed(false);
        Defeat.SetActive(true);
        Victory.SetActive(false);
        Victory_WaitingForRewardsLabel.gameObject.SetActive(false);
        NoRewards_TF.gameObject.SetActive(false);
        MoveMonstersController.SetMoveEnabled(false);
        BattleItemsController.instance.SetBattleItemsEnabled(false);

        // The raid layout swaps the resurrect offer, counter, level name and navigation panel for
        // the damage container and the direct OK button.
        Defeat_okButton.SetActive(inBossRaid);
        GuildBossRaidContainer.SetActive(inBossRaid);
        defeatButtonPanel.gameObject.SetActive(!inBossRaid);
        Defeat_Resurrect.SetActive(!inBossRaid);
        Defeat_Counter_TF.gameObject.SetActive(!inBossRaid);
        levelName.gameObject.SetActive(!inBossRaid);

        string txt = inBossRaid ? "#guild_boss_raid_defeat" : "#defeat";
        Defeat_TitleTF.text = Localization.instance.Get(txt);

        if (inBossRaid)
        {
            // Shows the active raid's lastDamage in the short form MyUtil.GetShortNumberString
            // produces.
            GuildBossRaidData data = JalviRo.AllGuildInfo.GetActiveBossRaid(false);
            BossDamage_TF.text = MyUtil.GetShortNumberString(data.lastDamage);
        }

        // Must run before the tutorial check below, because that check reads resurrect_data, which
        // InitResurrect loads.
        InitResurrect();

        // Only while FinishedTutorialsContains(25) is false. It fires the defeat trigger, plus a
        // second trigger when a resurrect is possible right now, either from stock or because gems
        // cover the price.
        if (!UserDataStorage.FinishedTutorialsContains(25))
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.DEFEAT_WINDOW_OPENED);
            if (resurrect_data.count > 0 || UserDataStorage.Gems >= resurrect_data.price)
            {
                TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.DEFEAT_WINDOW_OPENED_WITH_POSSIBLE_RESURRECT);
            }
        }

        ButtonEventListener.AddFunctionToButton(Defeat_ResurrectButton, OnResurrectClicked);
        WindowScriptCore<NewEnemyWindow>.instance.HideNewMonster();
        SoundManager.stopMusic();
        SoundManager.Play("fight_all_dead");
        // The counter shows timer + 1, so it reads 5 before the coroutine starts rewriting it each
        // step.
        defeat_resurrect_timer = RESURRECT_TIMER;
        Defeat_Counter_TF.text = (defeat_resurrect_timer + 1) + "";
        WindowManager.ShowWindow(WindowScriptCore<LevelCompletedWindow>.NAME);

        // Attached to the counter's fade-in, which starts at 1.125 s and lasts 0.375 s, so the
        // countdown begins 1.5 s after this call and never in a boss raid.
        TweenDelegate.TweenCallback onAnimationsCompleted = delegate
        {
            if (!inBossRaid)
            {
                StartCoroutine("DefeatResurrectCoroutine");
            }
        };

        // The close button stays hidden until OnDefeatResurrectTimer shows it, so the offer cannot
        // be skipped while it counts down.
        defeatClose.SetActive(false);
        Defeat_Counter_TF.alpha = 0;
        Defeat_Resurrect.GetComponent<UIPanel>().alpha = 0;
        top_fade.alpha = 0;
        bot_fade.alpha = 0;
        levelName.alpha = 0;
        Defeat_Shield.alpha = 0;
        // Shield timeline: it starts at 2.5 times its size and invisible, shrinks to half size
        // from 0.375 s to 0.656 s, then eases back to normal from 0.666 s, when the skl_block
        // sound plays.
        Defeat_Shield.transform.localScale = Defeat_shieldNormalSize * 2.5F;
        Defeat_Arrow_Bot.alpha = 0;
        Defeat_Arrow_Top.alpha = 0;
        // The arrows start from fixed local points and fly back to their recorded resting
        // positions: the bottom arrow at 1.125 s and the top one at 1.3125 s, each over 0.1875 s,
        // with an atk_arrow2 sound at each start.
        Defeat_Arrow_Top.transform.localPosition = new Vector3(-110, 453, Defeat_Arrow_Top_Pos.z);
        Defeat_Arrow_Bot.transform.localPosition = new Vector3(-290, 436, Defeat_Arrow_Bot_Pos.z);
        Defeat_TitleBG.alpha = 0;
        // The title background starts at half its width and stretches back over the first 0.375 s
        // while fading in.
        Defeat_TitleBG.transform.localScale = new Vector3(Defeat_TitleBGScale.x / 2.0F, Defeat_TitleBGScale.y, Defeat_TitleBGScale.z);
        Defeat_TitleTF.alpha = 0;
        Defeat_TitleTF.transform.localScale = Defeat_TitleTFScale * 2.5F;
        Defeat_Lenta.transform.localScale = Defeat_LentaScale * 2.5F;
        Defeat_Lenta.alpha = 0;
        defeatButtonPanel.alpha = 0;

        // Exactly one of the fuse and quest buttons is shown: fuse when the level's recommendRank
        // is 0 or less, quest when it is positive.
        fuseButton.transform.parent.gameObject.SetActive(UserDataStorage.currentLevel.recommendRank <= 0);
        questButton.transform.parent.gameObject.SetActive(UserDataStorage.currentLevel.recommendRank > 0);

        if (!FieldController.isMultiplayer)
        {
            MapLevelData mapLevel = (MapLevelData)UserDataStorage.currentLevel.mapLevel;
            string sector = mapLevel.sector_type.Replace("Sector", string.Empty).ToLower();
            // Builds the name key from the sector type without "Sector", lowercased, followed by
            // the level type, sector and location ids. For example, EventSector, Level, 2, 3,
            // level 4 of 10 gives "#eventlevel_2_3_name" localized plus " 4/10".
            string txtLevelname = Localization.instance.Get("#" + sector + mapLevel.type.ToLower() + "_" + ((int)mapLevel.sector_id) + "_" + ((int)mapLevel.location_id) + "_name") + " " + ((int)mapLevel.level_id) + "/" + MapLevelDataObscured.GetLevelsInLocationCount(mapLevel);
            // Removes the five statue markup tags that the localized name may contain.
            txtLevelname = txtLevelname.Replace("[statue_1]", string.Empty);
            txtLevelname = txtLevelname.Replace("[statue_2]", string.Empty);
            txtLevelname = txtLevelname.Replace("[statue_3]", string.Empty);
            txtLevelname = txtLevelname.Replace("[statue_4]", string.Empty);
            txtLevelname = txtLevelname.Replace("[statue_5]", string.Empty);

            levelName.text = txtLevelname;
        }
        else
        {
            levelName.text = string.Empty;
        }

        // Turns the back fade on over the first 0.1875 s, matching the top and bottom fade strips.
        WindowManager.SetBackFadeTweenEnabled(true, HEADER_TWEEN_TIME * (1.0F / 8.0F), 151.0F / 255.0F, 0);
        HOTween.To(top_fade, HEADER_TWEEN_TIME * (1.0F / 8.0F), new TweenParms().
            Prop("alpha", 0.9F).
            Ease(EaseType.Linear));
        HOTween.To(bot_fade, HEADER_TWEEN_TIME * (1.0F / 8.0F), new TweenParms().
            Prop("alpha", 0.9F).
            Ease(EaseType.Linear));
        HOTween.To(levelName, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
            Prop("alpha", 1).
            Ease(EaseType.Linear));
        HOTween.To(Defeat_TitleBG.transform, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
            Prop("localScale", Defeat_TitleBGScale).
            Ease(EaseType.Linear));
        HOTween.To(Defeat_TitleBG, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
            Prop("alpha", 1.0F).
            Ease(EaseType.Linear));
        // Shrink phase of the shield. The next tween starts 0.01 s after this one ends so the two
        // never overlap on the same property.
        HOTween.To(Defeat_Shield.transform, HEADER_TWEEN_TIME * (3.0F / 16.0F), new TweenParms().
            Prop("localScale", Defeat_shieldNormalSize * 0.5F).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (1.0F / 4.0F)));
        HOTween.To(Defeat_Shield.transform, HEADER_TWEEN_TIME * (1.0F / 16.0F), new TweenParms().
            Prop("localScale", Defeat_shieldNormalSize).
            Ease(EaseType.EaseOutBack).
            Delay(HEADER_TWEEN_TIME * (7.0F / 16.0F) + 0.01F));
        HOTween.To(Defeat_Shield, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
            Prop("alpha", 1).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (1.0F / 4.0F)));
        // The title text and ribbon scale down from 2.5 times size and fade in together from 0.75
        // s to 1.125 s.
        HOTween.To(Defeat_TitleTF.transform, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
            Prop("localScale", Defeat_TitleTFScale).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (1.0F / 2.0F)));
        HOTween.To(Defeat_TitleTF, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
            Prop("alpha", 1.0F).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (1.0F / 2.0F)));
        HOTween.To(Defeat_Lenta.transform, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
            Prop("localScale", Defeat_LentaScale).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (1.0F / 2.0F)));
        HOTween.To(Defeat_Lenta, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
            Prop("alpha", 1.0F).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (1.0F / 2.0F)));
        // This fade carries the OnComplete that starts the countdown, so changing its delay or
        // length moves the countdown's start.
        HOTween.To(Defeat_Counter_TF, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
            Prop("alpha", 1.0F).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (3.0F / 4.0F)).
            OnComplete(onAnimationsCompleted));
        HOTween.To(Defeat_Resurrect.GetComponent<UIPanel>(), HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
            Prop("alpha", 1.0F).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (3.0F / 4.0F)));
        HOTween.To(Defeat_Arrow_Bot, HEADER_TWEEN_TIME * (1.0F / 16.0F), new TweenParms().
            Prop("alpha", 1.0F).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (3.0F / 4.0F)));
        HOTween.To(Defeat_Arrow_Bot.transform, HEADER_TWEEN_TIME * (1.0F / 8.0F), new TweenParms().
            Prop("localPosition", Defeat_Arrow_Bot_Pos).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (3.0F / 4.0F)));
        HOTween.To(Defeat_Arrow_Top, HEADER_TWEEN_TIME * (1.0F / 16.0F), new TweenParms().
            Prop("alpha", 1.0F).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (7.0F / 8.0F)));
        HOTween.To(Defeat_Arrow_Top.transform, HEADER_TWEEN_TIME * (1.0F / 8.0F), new TweenParms().
            Prop("localPosition", Defeat_Arrow_Top_Pos).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME * (7.0F / 8.0F)));

        // Arrow hit sounds at 1.5 s and 1.6875 s, after both arrows have landed.
        Initializer.WaitForProcedure(
            HEADER_TWEEN_TIME,
            delegate { SoundManager.Play("atk_arrow_3_hit"); });
        Initializer.WaitForProcedure(
            HEADER_TWEEN_TIME * (9.0F / 8.0F),
            delegate { SoundManager.Play("atk_arrow_3_hit"); });
        Initializer.WaitForProcedure(
            HEADER_TWEEN_TIME * (3.0F / 4.0F),
            delegate { SoundManager.Play("atk_arrow2"); });
        Initializer.WaitForProcedure(
            HEADER_TWEEN_TIME * (7.0F / 8.0F),
            delegate { SoundManager.Play("atk_arrow2"); });
        Initializer.WaitForProcedure(
            HEADER_TWEEN_TIME * (7.0F / 16.0F) + 0.01F,
            delegate { SoundManager.Play("skl_block"); });
    }

    /// <summary>
    /// Shows the victory variant. It first settles outside state: MonsterCompareWindow deferral,
    /// friend warlord use, guild resources and rating text. The first level then leaves at once
    /// through a faded scene change. Every other level blocks input, turns on the back fade at 1 s,
    /// and at 2 s resets and plays the header and fills the reward row. InitHandlers, reached
    /// through AnimateRewards, then binds the OK button.
    /// </summary>
    public void ShowLevelCompleted()
    {
        bool inBossRaid = UserDataStorage.InGuildRaidBossLevel; 

        infoBlocked = false;
        FieldHighlightController.armyTilesHighlihgted = false;
        WindowScriptCore<BattlefieldWindow>.instance.SetBattlePanelEnabled(false);

        // Closes the server-rewards handshake, so rewards that arrive during the two-second wait
        // are only stored until the contents have been reset.
        SetCanRecieveRewardsFromServer(false);

        ChooseLevelWindow.wasShownAfterLevel = false;

        LevelIsCompleted = true;
        isLevelFinishedShowing = true;
        Victory_WaitingForRewardsLabel.gameObject.SetActive(false);
        NoRewards_TF.gameObject.SetActive(false);
        BattleItemsController.instance.LevelCompleteLock();
        WindowManager.HideWindow(WindowScriptCore<NoMoneyWindow>.NAME, true);

        MonsterActionListener.GetEthernalSignal(MonsterActionListener.EthernalSignals.LevelCompleted);
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.LEVEL_COMPLETED_WINDOW_SHOWED);

        GuildBossRaidContainer.SetActive(false);
        levelName.gameObject.SetActive(!inBossRaid);

        // localProgress rises by one per victory and stops at LOAD_TIP_ROOF.
        if (StatisticsHelper.localProgress < Constants.LOAD_TIP_ROOF)
        {
            StatisticsHelper.localProgress++;
        }
        TopPanel.instance.SetDescriptionShowerState(false);
        // If MonsterCompareWindow is open, the whole method is re-run when it hides. The steps
        // above therefore run twice, and the cap keeps localProgress from going past
        // LOAD_TIP_ROOF.
        if (WindowScriptCore<MonsterCompareWindow>.IsInstantiatedAndShown())
        {
            WindowScriptCore<MonsterCompareWindow>.instance.onHide = ShowLevelCompleted;
            return;
        }
        if (WindowScriptCore<EnergyWindow>.IsInstantiatedAndShown())
        {
            WindowManager.HideWindow(WindowScriptCore<EnergyWindow>.NAME, true);
        }
        // Consumes the friend warlord, either on the server or by applying and recording the
        // reward locally. It then signals the quest and marks the cached friend as unusable so the
        // same friend is not offered again from the cache.
        if (UserDataStorage.HasFriendWarlord)
        {
            if (GameSettings.USE_SERVER)
            {
                JalviRo.UseFriendWarlord(FieldController.instance.friendId);
                var msg = "[localize=#chat_message_warlord; replace=val:" + Constants.PAL_POINTS_PER_USE_TO.ToString() + "]";
            }
            else
            {
                UserDataStorage.ApplyReward(UserDataStorage.GetRewardForUseFriensWarlord(), true);
                UserDataStorage.AddCollectedOnLevelReward(UserDataStorage.GetRewardForUseFriensWarlord());
            }
            QuestHandler.GetSignal(global::QuestHandler.QuestSignal.FriendWarlordUsed, null, 1);
            var friend = JalviRo.cachedFriends.Find((LightFriend x) => x.ID == FieldController.instance.friendId);
            if (friend != null)
            {
                friend.canUseWarlord = 0;
            }
        }

        // fromBoss is just InGuildMatch(). Guild resources show for a guild match that is not free
        // PvP, or for a single-player guild sector level that is not the raid boss.
        var fromBoss = JalviRo.AllGuildInfo.InGuildMatch();
        var guildInvulnerability = fromBoss;
        if (fromBoss)
        {
            guildInvulnerability = !JalviRo.AllGuildInfo.GetGuildMatch().freeGuildPvP;
        }

        var isGuildInvulnerability = !FieldController.isMultiplayer && UserDataStorage.currentLevel.mapLevel.currentSectorType == SectorTypeEnum.GuildSector && !UserDataStorage.InGuildRaidBossLevel;
        var showGuildRes = guildInvulnerability || isGuildInvulnerability;

        GuildResContainner.SetActive(showGuildRes);     // показываем влияние и вклад!

        if (showGuildRes)
        {
            var contribution_count = 0;
            var influence_count = 0;

            // The wars rates apply whenever a guild match is active; otherwise the raid rates do.
            // Both are shown with a leading "+".
            if (fromBoss)
            {
                contribution_count = Constants.guild_contribution_wars_rate;
                influence_count = Constants.guild_influence_wars_rate;
            }
            else
            {
                contribution_count = Constants.guild_contribution_raids_rate;
                influence_count = Constants.guild_influence_raids_rate;
            }

            Contribution_TF.text = "+" + contribution_count;
            Influence_TF.text = "+" + influence_count;
        }

        InitRatingText();

        // The first level skips the victory screen. One faded transition tears the battle down and
        // starts the second level.
        if (UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel)
        {
            // Runs once the fade covers the screen. SetLevelCompleted comes before
            // SaveCurrentUserData, so the save already contains the completion and the copied
            // redeem link.
            Common.VoidDelegate onHideAllWindows = delegate
            {
                CheatButtonListener.EnableHUD(true);
                WindowManager.instance.SetCinemaFadeEnabled(false, 0.0F, null);
                TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.LEVEL_COMPLETED);
                CaptureInfoWindow.ForgetCapture();
                FieldArmyController.instance.CheckForTransformBackAndUnsummonAll ();
                FieldArmyController.instance.ResurrectArmyOnLevelEnd();
                WindowManager.SetBackFadeEnabled(false, 151.0F / 255.0F);
                WindowManager.SetFrontFadeEnabled(false);
                FieldCreator.instance.ClearField(false);
                FieldController.CloseBattlefield();
                UserDataStorage.SetLevelCompleted(UserDataStorage.currentLevel);
                UserDataStorage.initArmyChoosing();
                FieldController.inField = false;
                if (!string.IsNullOrEmpty(UserDataStorage.firstLvlRedeemLink))
                {
                    UserDataStorage.firstRedeemLink = UserDataStorage.firstLvlRedeemLink;
                }
                UserDataStorage.SaveCurrentUserData();

                WindowManager.instance.StartSecondLevel();
                MapManager.instance.ReinitMapLevelContracts();
                StatisticsHelper.IncrementStartedBeforeComplete(MapLevelDataObscured.SecondLevel);

                WindowScriptCore<BattlefieldWindow>.instance.SetEliteChance(false, 0f);
                WindowScriptCore<BattlefieldWindow>.instance.SetRainbowChance(false, 0f);
            };
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(onHideAllWindows, 2);
        }
        else
        {
            // Contract progress is signalled only for single-player levels outside the guild boss
            // raid.
            if (!FieldController.isMultiplayer && !inBossRaid)
                ContractHandler.instance.GetSignal("levelEnd");
            // Blocks the bank, the battlefield buttons and the battle items while the animation
            // plays. ShowCaptureMonsters unblocks the first two, and the switchWindow step of
            // InitHandlers unblocks the items.
            TopPanel.bankBlocked = true;
            WindowScriptCore<BattlefieldWindow>.instance.isButtonsBlocked = true;
            WindowScriptCore<NewEnemyWindow>.instance.HideNewMonster();
            MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE);
            BattleItemsController.instance.SetBattleItemsEnabled(false);
            BattleItemsController.instance.SetItemsBlocked(true);
            SoundManager.stopMusic();
            SoundManager.Play("fight_win");
            Common.VoidDelegate onCompleteTween = delegate
            {
                WindowManager.SetBackFadeTweenEnabled(true, HEADER_TWEEN_TIME, 151.0F / 255.0F, 0);
            };
            // Shows the reward row and hides the monster page and its arrows and ticket;
            // ShowMonsterProgress swaps these later.
            Victory_Rewards.gameObject.SetActive(true);
            Victory_Monsters.gameObject.SetActive(false);
            Victory_Monsters_arrowLeft.SetActive(false);
            Victory_Monsters_arrowRight.SetActive(false);
            victoryMonstersTicket.SetActive(false);
            // Runs 2 s after the call. It resets and animates the header and builds the rewards,
            // and its own timers count from this point.
            Common.VoidDelegate onWindowChangeTimer = delegate
            {
                Victory_okButton.SetActive(false);
                // Removes Victory's children whose names contain "_Effect". The shield sparks and
                // rays are created under this same parent, and the loop runs from the last child
                // to the first.
                for (int i = Victory.transform.childCount - 1; i > -1; i--)
                {
                    if (Victory.transform.GetChild(i).name.Contains("_Effect"))
                    {
                        Destroy(Victory.transform.GetChild(i).gameObject);
                    }
                }
                WindowManager.ShowWindow(WindowScriptCore<LevelCompletedWindow>.NAME);
                NewEnemyController.instance.Clear();
                WindowScriptCore<NewEnemyWindow>.instance.HideNewMonster();

                // Shows progress for the first unfinished quest that collects coins, in single
                // player only.
                QuestData collectCoinsQst = UserDataStorage.CurrentQuests.Find(x => x.modulation == QuestData.QuestModulation.Recourse && UserDataStorage.GetResourceTypeByString(x.modulationStr) == ResourceType.COINS && !x.isCompleted);

                if (collectCoinsQst != null && !FieldController.isMultiplayer)
                {
                    QuestProgressHandler.ShowQuestProgress(collectCoinsQst);
                }

                Defeat.SetActive(false);
                Victory.SetActive(true);
                top_fade.alpha = 0;
                bot_fade.alpha = 0;
                // Puts every header element back to its starting state (invisible, 2.5 times
                // scale, half-width background, swords offset) so a second victory replays the
                // same animation.
                Victory_Title_TF.alpha = 0;
                Victory_Title_TF.transform.localScale = Victory_titleNormalScale * 2.5F;
                Victory_PvPStrikes_TF.alpha = 0;
                Victory_Title_BG.alpha = 0;
                Victory_Title_BG.color = Color.white;
                Victory_Title_BG.transform.localScale = new Vector3(Victory_titleBGNormalScale.x / 2.0F, Victory_titleBGNormalScale.y, Victory_titleBGNormalScale.z);
                Victory_Lenta.alpha = 0;
                Victory_Lenta.transform.localScale = Victory_lentaNormalScale * 2.5F;
                // Reads Victory_normalSwordPosition. The getter for each sword, evaluated first in
                // its statement, has already written that sword's starting position into it.
                Victory_Sword_Left.localPosition = Victory_normalSwordPosition + LEFT_SWORD_SHIFT;
                Victory_Sword_Right.localPosition = Victory_normalSwordPosition + RIGHT_SWORD_SHIFT;
                Victory_Sword_LeftSprite.alpha = 0;
                Victory_Sword_RightSprite.alpha = 0;
                Victory_ShieldSprite.alpha = 0;
                Victory_Shield.localScale = Victory_ShieldNormalScale * 2.5F;

                Victory_RewardsLabel.alpha = 0;
                levelName.alpha = 0;

                if (!FieldController.isMultiplayer)
                {
                    MapLevelData mapLevel = (MapLevelData)UserDataStorage.currentLevel.mapLevel;
                    string sector = mapLevel.sector_type.Replace("Sector", string.Empty).ToLower();
                    string txtLevelname = Localization.instance.Get("#" + sector + mapLevel.type.ToLower() + "_" + ((int)mapLevel.sector_id) + "_" + ((int)mapLevel.location_id) + "_name") + " " + ((int)mapLevel.level_id) + "/" + MapLevelDataObscured.GetLevelsInLocationCount(mapLevel);
                    txtLevelname = txtLevelname.Replace("[statue_1]", string.Empty);
                    txtLevelname = txtLevelname.Replace("[statue_2]", string.Empty);
                    txtLevelname = txtLevelname.Replace("[statue_3]", string.Empty);
                    txtLevelname = txtLevelname.Replace("[statue_4]", string.Empty);
                    txtLevelname = txtLevelname.Replace("[statue_5]", string.Empty);

                    levelName.text = txtLevelname;
                }
                else
                {
                    levelName.text = string.Empty;
                }

                // The rewards caption depends on the mode: guild match, other multiplayer, or
                // single player.
                string _beginning = String.Empty;
                if (FieldController.isMultiplayer)
                {
                    if (JalviRo.AllGuildInfo.InGuildMatch())
                    {
                        _beginning = "#level_victory_guild_match_rewards";
                    }
                    else
                    {
                        _beginning = "#level_victory_pvp_rewards";
                    }
                }
                else
                {
                    _beginning = "#level_victory_single_rewards";
                }
                Victory_RewardsLabel.text = Localization.instance.Get(_beginning);

                // Hidden only in multiplayer when the match is free PvP or a free guild match.
                Victory_RewardsLabel.gameObject.SetActive(!FieldController.isMultiplayer || !(JalviRo.IsFreePvP() || JalviRo.AllGuildInfo.InFreeGuildMatch()));

                Hard_TF.localScale = Hard_TF_NormalScale * 2.0F;
                Hard_TF_Sprite.alpha = 0.0F;
                Hard_TF_Sprite.enabled = !FieldController.isMultiplayer;

                if (!FieldController.isMultiplayer)
                {
                    // The difficulty index is shifted up by one and held at 1 or more, and text
                    // shows only above 1. An index of 1 gives "#stage_difficulty_2"; 0 or less
                    // gives 1 and an empty label.
                    int hardtype = DifficultyItemsController.getIntByHard(UserDataStorage.currentLevel.mapLevel.currentHard) + 1;
                    if (hardtype < 1)
                    {
                        hardtype = 1;
                    }
                    bool showHardText = hardtype > 1;
                    Hard_TF_Sprite.text = showHardText ? Localization.instance.Get("#stage_difficulty_" + hardtype) : String.Empty;
                }

                // Header timeline from this point: fades 0–0.19 s, title background 0–0.375 s,
                // left sword 0.375–0.76 s, right sword 0.56–0.95 s, shield 0.75–1.135 s with
                // sparks at 1.04 s, then title, ribbon and difficulty 1.125–1.5 s.
                HOTween.To(top_fade, HEADER_TWEEN_TIME * (1.0F / 8.0F), new TweenParms().
                    Prop("alpha", 0.9F).
                    Ease(EaseType.Linear));
                HOTween.To(bot_fade, HEADER_TWEEN_TIME * (1.0F / 8.0F), new TweenParms().
                    Prop("alpha", 0.9F).
                    Ease(EaseType.Linear));
                HOTween.To(levelName, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("alpha", 1).
                    Ease(EaseType.Linear));
                HOTween.To(Victory_Title_BG.transform, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("localScale", Victory_titleBGNormalScale).
                    Ease(EaseType.Linear));
                HOTween.To(Victory_Title_BG, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("alpha", 1.0F).
                    Ease(EaseType.Linear));
                // Overshoot for the left sword. 1.2 times the shift, mirrored, puts it at rest +
                // (96, -92.4) before the EaseOutBack tween settles it at 0.666 s.
                HOTween.To(Victory_Sword_Left, HEADER_TWEEN_TIME * (3.0F / 16.0F), new TweenParms().
                    Prop("localPosition", Victory_normalSwordPosition - LEFT_SWORD_SHIFT * 1.2F).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (1.0F / 4.0F)));
                HOTween.To(Victory_Sword_Left, HEADER_TWEEN_TIME * (1.0F / 16.0F), new TweenParms().
                    Prop("localPosition", Victory_normalSwordPosition).
                    Ease(EaseType.EaseOutBack).
                    Delay(HEADER_TWEEN_TIME * (7.0F / 16.0F) + 0.01F));
                HOTween.To(Victory_Sword_LeftSprite, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("alpha", 1).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (1.0F / 4.0F)));
                // Dagger sound for the left sword at 0.5725 s; the right sword's comes at 0.76 s.
                Initializer.WaitForProcedure(
                    HEADER_TWEEN_TIME * (6.0F / 16.0F) + 0.01F,
                    delegate { SoundManager.Play("atk_dagger"); });
                HOTween.To(Victory_Sword_Right, HEADER_TWEEN_TIME * (3.0F / 16.0F), new TweenParms().
                    Prop("localPosition", Victory_normalSwordPosition - RIGHT_SWORD_SHIFT * 1.2F).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (3.0F / 8.0F)));
                HOTween.To(Victory_Sword_Right, HEADER_TWEEN_TIME * (1.0F / 16.0F), new TweenParms().
                    Prop("localPosition", Victory_normalSwordPosition).
                    Ease(EaseType.EaseOutBack).
                    Delay(HEADER_TWEEN_TIME * (9.0F / 16.0F) + 0.01F));
                HOTween.To(Victory_Sword_RightSprite, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("alpha", 1).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (3.0F / 8.0F)));
                Initializer.WaitForProcedure(
                    HEADER_TWEEN_TIME * (8.0F / 16.0F) + 0.01F,
                    delegate { SoundManager.Play("atk_dagger"); });
                HOTween.To(Victory_Shield, HEADER_TWEEN_TIME * (3.0F / 16.0F), new TweenParms().
                    Prop("localScale", Victory_ShieldNormalScale * 0.5F).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (1.0F / 2.0F)));
                HOTween.To(Victory_Shield, HEADER_TWEEN_TIME * (1.0F / 16.0F), new TweenParms().
                    Prop("localScale", Victory_ShieldNormalScale).
                    Ease(EaseType.EaseOutBack).
                    Delay(HEADER_TWEEN_TIME * (11.0F / 16.0F) + 0.01F));
                HOTween.To(Victory_ShieldSprite, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("alpha", 1).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (1.0F / 2.0F)));
                // Fires as the shield bounce starts at 1.041 s. The sparks and rays are placed at
                // the shield's position, the rays one unit further along z.
                Initializer.WaitForProcedure(
                    HEADER_TWEEN_TIME * (11.0F / 16.0F) + 0.01F,
                    delegate
                    {
                        SkillEffect.CreateEffect(Victory_Shield.parent, Victory_Shield.localPosition, SkillEffect.EffectType.LEVEL_VICTORY_SPARKS, true, true);
                        SkillEffect.CreateEffect(Victory_Shield.parent, Victory_Shield.localPosition + new Vector3(0, 0, 1), SkillEffect.EffectType.LEVEL_VICTORY_RAYS, true, true);
                        SoundManager.Play("skl_block");
                        SoundManager.Play("phrase_victory");
                    });
                HOTween.To(Victory_Title_TF.transform, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("localScale", Victory_titleNormalScale).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (3.0F / 4.0F)));
                HOTween.To(Victory_Title_TF, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("alpha", 1.0F).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (3.0F / 4.0F)));
                HOTween.To(Victory_Lenta.transform, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("localScale", Victory_lentaNormalScale).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (3.0F / 4.0F)));
                HOTween.To(Victory_Lenta, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("alpha", 1.0F).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (3.0F / 4.0F)));
                // Darkens the title background from white to the grey colour in step with the
                // title; onOkButtonActivation sets the same colour directly.
                HOTween.To(Victory_Title_BG, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("color", new Color(0.588F, 0.588F, 0.588F)).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (3.0F / 4.0F)));
                HOTween.To(Hard_TF, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("localScale", Hard_TF_NormalScale).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (3.0F / 4.0F)));
                HOTween.To(Hard_TF_Sprite, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                    Prop("alpha", 1f).
                    Ease(EaseType.Linear).
                    Delay(HEADER_TWEEN_TIME * (3.0F / 4.0F)));

                // Clears the reward elements and monster cards left from the previous showing
                // before new ones are created.
                for (int i = Victory_Rewards.childCount - 1; i > -1; i--)
                {
                    Destroy(Victory_Rewards.GetChild(i).gameObject);
                }
                for (int i = Victory_Monsters.childCount - 1; i > -1; i--)
                {
                    Destroy(Victory_Monsters.GetChild(i).gameObject);
                }
                // Reference point for AnimateRewards' delay; see the timestamp field.
                timestamp = DateTime.Now;
                bool isMultiplayer = FieldController.isMultiplayer;
                // In multiplayer the rewards come from the server. A waiting label pulses until
                // they arrive, and the handshake is opened after the reset so stored rewards show
                // at once.
                if (isMultiplayer)
                {
                    Victory_WaitingForRewardsLabel.gameObject.SetActive(true);
                    NoRewards_TF.gameObject.SetActive(false);
                    Victory_WaitingForRewardsLabel.alpha = 0;
                    // Placeholder only. It is reassigned below before onTweenedOut first runs, and
                    // onTweenedOut reads the variable at call time, so the two delegates
                    // alternate.
                    TweenDelegate.TweenCallback onTweenedIn = delegate { };
                    TweenDelegate.TweenCallback onTweenedOut = delegate
                    {
                        if (!Victory_WaitingForRewardsLabel.gameObject.activeSelf)
                        {
                            return;
                        }
                        // Each half-pulse lasts 0.375 s. The loop stops when
                        // ShowRecievedFromServerRewards deactivates the label, because both
                        // delegates return when the label is inactive.
                        HOTween.To(Victory_WaitingForRewardsLabel, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                            Prop("alpha", 1).
                            OnComplete(onTweenedIn));
                    };
                    onTweenedIn = delegate
                    {
                        if (!Victory_WaitingForRewardsLabel.gameObject.activeSelf)
                        {
                            return;
                        }
                        HOTween.To(Victory_WaitingForRewardsLabel, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                            Prop("alpha", 0).
                            OnComplete(onTweenedOut));
                    };
                    onTweenedOut();

                    SetCanRecieveRewardsFromServer(true);
                }
                else
                {
                    List<LevelReward> levelRewards = new List<LevelReward>();
                    if (!FieldController.isMultiplayer)
                    {
                        // If the level was already completed, only its GOLD rewards are listed;
                        // otherwise every reward is cloned. Because of the clones, the EXP scaling
                        // below changes copies and not the level's stored rewards.
                        levelRewards = UserDataStorage.LevelCompleted(UserDataStorage.currentLevel.mapLevel) ? UserDataStorage.currentLevel.Rewards.FindAll(obj => obj.Type == LevelReward.RewardType.GOLD) : UserDataStorage.currentLevel.Rewards.ConvertAll(x => x.Clone());
                        foreach (LevelReward rew in levelRewards)
                        {
                            if (rew.Type == LevelReward.RewardType.EXP)
                            {
                                // The multiplier is the sum of the two experience bonuses minus 1,
                                // so bonuses of 1.5 and 1.2 turn 100 into 170, and 1.0 and 1.0
                                // leave it at 100.
                                rew.quantity = (int)(rew.quantity * (UserDataStorage.boosterBonuses.levelPlayerExperience + UserDataStorage.TimeBoosterBonuses.levelPlayerExperience - 1.0F));
                            }
                        }

                        float goldCol = UserDataStorage.GetCollectedOnLevelGold();
                        float stoneCol = UserDataStorage.GetCollectedOnLevelStone();
                        float woodCol = UserDataStorage.GetCollectedOnLevelWood();
                        float holidayCol = UserDataStorage.GetCollectedOnLevelHolidayRewards();

                        // A gem commit is needed if gems were collected on the field, the rewards
                        // include a positive GEMS entry, or a chest holds gems.
                        LevelReward gemCollect = levelRewards.FindLast(x => x.Type == LevelReward.RewardType.GEMS);
                        bool gemChest = CollectInfoWindow.hasChestWithGems();
                        bool hasGems = UserDataStorage.GetCollectedOnLevelGems() > 0 || (gemCollect != null && gemCollect.quantity > 0) || gemChest;

                        if (goldCol > 0)
                        {
                            // Counts collected gold towards the GoldInGoldMineGot achievement only
                            // for EventSector location 8.
                            if (UserDataStorage.currentLevel.mapLevel.sector_type == "EventSector" && (int)(UserDataStorage.currentLevel.mapLevel.location_id) == 8)
                            {
                                UserDataStorage.achievements.GoldInGoldMineGot += (int)goldCol;
                            }

                            // AnimateRewards and the booster logic find the collected gold by this
                            // reward_id, so the id must stay in step with them.
                            LevelReward gold = new LevelReward(LevelReward.RewardType.GOLD, (int)goldCol);
                            gold.reward_id = "level_gold_reward_collected";
                            levelRewards.Add(gold);
                        }

                        if (stoneCol > 0)
                        {
                            levelRewards.Add(new LevelReward(LevelReward.RewardType.STONE, (int)stoneCol));
                        }

                        if (woodCol > 0)
                        {
                            levelRewards.Add(new LevelReward(LevelReward.RewardType.WOOD, (int)woodCol));
                        }

                        if (holidayCol > 0)
                        {
                            levelRewards.Add(new LevelReward(LevelReward.RewardType.holiday_resource, (int)holidayCol));
                        }

                        // Cleared after the collected amounts have been copied into rewards, so
                        // they are not counted twice on the next level.
                        UserDataStorage.ClearCollectedOnLevelRewards();

                        LevelInfoData levelInfo = LevelInfoDataHelper.GetLevelInfoData(UserDataStorage.currentLevel.mapLevel);
                        // The gem reward for the current difficulty is added only when the level
                        // is not yet completed at that difficulty and the reward is positive.
                        bool isIncompleteFirstTime = !levelInfo.LevelIsCompletedAtCurrentHard(UserDataStorage.currentLevel.mapLevel.currentHard);

                        if (isIncompleteFirstTime)
                        {
                            LevelReward gem_reward_for_hard = levelInfo.GetGemRewardForHardType(UserDataStorage.currentLevel.mapLevel.currentHard);
                            if (gem_reward_for_hard != null && gem_reward_for_hard.quantity > 0)
                            {
                                levelRewards.Add(gem_reward_for_hard);
                                hasGems = true;
                            }
                        }

                        // The serialized map level goes into both the log line and the gem commit
                        // sent through JalviRo.
                        var jsonText = MyUtil.ObjectToJsonString(levelInfo.mapLevel);
                        UnityEngine.Debug.Log("LEVEL END " + jsonText + " with gems? " + hasGems);

                        if (hasGems)
                        {
                            JalviRo.changeGemsAddNew(GemsCommitReasons.LEVEL_END, jsonText);
                        }
                        // In a guild boss raid the damage dealt is listed as a BOSS_DAMAGE reward.
                        if (inBossRaid)
                        {
                            GuildBossRaidData activeBossRaid = JalviRo.AllGuildInfo.GetActiveBossRaid(false);
                            LevelReward guildReward = new LevelReward(LevelReward.RewardType.BOSS_DAMAGE, activeBossRaid.lastDamage);
                            levelRewards.Add(guildReward);
                        }
                    }
                    // AnimateRewards drops EXP entries before displaying, and it schedules
                    // InitHandlers.
                    AnimateRewards(levelRewards);
                }


                // Runs 1.695 s after the reset, just after the header's last tween. It finishes
                // and snaps the header elements to their final values, so nothing is left
                // mid-animation.
                Common.VoidDelegate onOkButtonActivation = delegate
                {
                    FakeLevelFinishedShowed = false;
                    HOTween.Complete(Victory_Title_BG.transform);
                    HOTween.Complete(Victory_Title_BG);
                    HOTween.Complete(Victory_Sword_Left);
                    HOTween.Complete(Victory_Sword_LeftSprite);
                    HOTween.Complete(Victory_Sword_Right);
                    HOTween.Complete(Victory_Sword_RightSprite);
                    HOTween.Complete(Victory_Shield);
                    HOTween.Complete(Victory_ShieldSprite);
                    HOTween.Complete(Victory_Title_TF.transform);
                    HOTween.Complete(Victory_Title_TF);
                    HOTween.Complete(Victory_Lenta.transform);
                    HOTween.Complete(Victory_Lenta);
                    Victory_Title_BG.transform.localScale = Victory_titleBGNormalScale;
                    Victory_Title_BG.alpha = 1;
                    Victory_Sword_Left.localPosition = Victory_normalSwordPosition;
                    Victory_Sword_LeftSprite.alpha = 1;
                    Victory_Sword_Right.localPosition = Victory_normalSwordPosition;
                    Victory_Sword_RightSprite.alpha = 1;
                    Victory_Shield.localScale = Victory_ShieldNormalScale;
                    Victory_ShieldSprite.alpha = 1;
                    Victory_Title_TF.transform.localScale = Victory_titleNormalScale;
                    Victory_Title_TF.alpha = 1;
                    Victory_Lenta.transform.localScale = Victory_lentaNormalScale;
                    Victory_Lenta.alpha = 1;
                    Victory_Title_BG.color = new Color(0.588F, 0.588F, 0.588F);
                };

                Initializer.WaitForProcedure(
                    HEADER_TWEEN_TIME * (1 + 0.13f),
                    onOkButtonActivation);
            };


            // The two-second wait before the victory contents appear.
            Initializer.WaitForProcedure(
                2f,
                onWindowChangeTimer);
        

            // Back fade turns on at 1 s, during the wait.
            Initializer.WaitForProcedure(
                1,
                onCompleteTween);
        }
    }

    /// <summary>
    /// Opens or closes the handshake. Opening it shows rewards that are already stored; closing it
    /// leaves stored rewards in place for later.
    /// </summary>
    public void SetCanRecieveRewardsFromServer(bool can_recieve)
    {
        CanShowRecievedRewards = can_recieve;
        if (CanShowRecievedRewards && ServerRewardsRecieved)
        {
            ShowRecievedFromServerRewards();
        }
    }

    /// <summary>
    /// Stores server rewards. They are shown at once only if the screen has already opened the
    /// handshake; otherwise SetCanRecieveRewardsFromServer(true) shows them later.
    /// </summary>
    public void RecieveExternalVictoryRewards(List<LevelReward> rewards)
    {
        RecievedAndWaitingRewards = rewards;
        ServerRewardsRecieved = true;
        if (CanShowRecievedRewards)
        {
            ShowRecievedFromServerRewards();
        }
    }

    /// <summary>
    /// Shows the server rewards. It stops the waiting pulse, fills the PvP strike text, applies the
    /// win rewards at once and animates them. Strike rewards stay in AllRewards for the second OK
    /// stage. The handshake is cleared so the same rewards are not shown twice.
    /// </summary>
    private void ShowRecievedFromServerRewards()
    {
        Victory_WaitingForRewardsLabel.gameObject.SetActive(false);
        AllRewards = RecievedAndWaitingRewards;

        Victory_PvPStrikes_TF.alpha = 0.0F;
        Victory_PvPStrikes_TF.transform.localScale = Victory_PVPTitleNormalScale * 2.5F;
        string text = string.Empty;
        // Strike text only outside guild matches: %count% becomes the current pvpStrikes and
        // %next_count% the value from GetLastStrike.
        if (FieldController.isMultiplayer && !JalviRo.AllGuildInfo.InGuildMatch())
        {
            int lastStrike = PvPRewardsDataHelper.GetLastStrike();
            text = Localization.instance.Get("#pvp_wins");
            text = text.Replace("%count%", UserDataStorage.pvpStrikes.ToString());
            text = text.Replace("%next_count%", lastStrike.ToString());
        }
        else
        {
            text = string.Empty;
        }
        Victory_PvPStrikes_TF.text = text;
        // Hidden only in multiplayer free PvP. It scales and fades in over 0.1875 s after a delay
        // of 1.5 s.
        Victory_PvPStrikes_TF.gameObject.SetActive(!FieldController.isMultiplayer || !JalviRo.IsFreePvP());
        HOTween.To(Victory_PvPStrikes_TF.transform, HEADER_TWEEN_TIME * (1.0F / 8.0F), new TweenParms().
            Prop("localScale", Victory_PVPTitleNormalScale).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME));
        HOTween.To(Victory_PvPStrikes_TF, HEADER_TWEEN_TIME * (1.0F / 8.0F), new TweenParms().
            Prop("alpha", 1.0F).
            Ease(EaseType.Linear).
            Delay(HEADER_TWEEN_TIME));
        // Only the win subtype is applied and displayed here; strike entries are applied by
        // OnOkButtonClicked.
        List<LevelReward> WinRewards = AllRewards.FindAll((LevelReward obj) => obj.Pvp_Subtype == PVPRemoteRewardSubtype.win);

        

        foreach (LevelReward reward in WinRewards)
        {
            UserDataStorage.ApplyReward(reward, true);
        }
        // True when at least one win reward exists. The no-rewards text shows when there are none,
        // while free PvP and free guild matches always show the training text instead.
        bool show_no_rewards_text = WinRewards != null && WinRewards.Count > 0;
        if (JalviRo.IsFreePvP() || JalviRo.AllGuildInfo.InFreeGuildMatch())
        {
            NoRewards_TF.gameObject.SetActive(true);
            NoRewards_TF.text = Localization.instance.Get("#pvp_victory_training_descr");
        }
        else
        {
            NoRewards_TF.gameObject.SetActive(!show_no_rewards_text);
            NoRewards_TF.text = Localization.instance.Get("#no_pvp_win_rewards_text");
        }

        RecievedAndWaitingRewards = null;
        ServerRewardsRecieved = false;

        CanShowRecievedRewards = false;
        AnimateRewards(WinRewards);
    }

    /// <summary>
    /// Counts the resurrect offer down in 0.7 s steps, rewriting the counter each step. If the
    /// timer passes zero with no resurrect and the gate still set, the defeat options appear.
    /// timeCounting tells ContinueEnumerator whether a run is still alive.
    /// </summary>
    private IEnumerator DefeatResurrectCoroutine()
    {
        timeCounting = true;
        while ((defeat_resurrect_timer > -1) && countResurrect)
        {
            Defeat_Counter_TF.text = (defeat_resurrect_timer + 1) + "";
            // After waking, the gate is checked again. A pause during the wait keeps the timer
            // value, so the restarted countdown shows the same number again.
            yield return new WaitForSeconds(0.7f);
            if (countResurrect)
            {
                defeat_resurrect_timer--;
            }
        }
        if (!resurrectUsed && countResurrect)
        {
            OnDefeatResurrectTimer();
        }
        timeCounting = false;
    }

    /// <summary>
    /// Only clears the gate; the running coroutine notices when it wakes from its current wait.
    /// </summary>
    private void StopEnumerator()
    {
        countResurrect = false;
    }

    private bool timeCounting = false;
    /// <summary>
    /// Resumes after NoMoneyWindow closes. It restores the back fade and depth, reopens the gate,
    /// and starts a new coroutine only if the old one has already finished; otherwise the old one
    /// keeps going.
    /// </summary>
    private void ContinueEnumerator()
    {
        WindowManager.SetBackFadeEnabled(true, 151.0F / 255.0F);
        SetDepthed(false);
        countResurrect = true;
        if (!timeCounting)
        {
            StartCoroutine("DefeatResurrectCoroutine");
        }
    }

    /// <summary>
    /// Called when the resurrect offer lapses. It consumes the friend warlord as victory does,
    /// swaps the counter and offer for the navigation panel, counts a PvE defeat and binds the
    /// close and navigation buttons. It unbinds the resurrect button and its callback so a late
    /// resurrect cannot apply.
    /// </summary>
    private void OnDefeatResurrectTimer()
    {
        if (UserDataStorage.HasFriendWarlord)
        {
            if (GameSettings.USE_SERVER)
            {
                JalviRo.UseFriendWarlord(FieldController.instance.friendId);
                var msg = "[localize=#chat_message_warlord; replace=val:" + Constants.PAL_POINTS_PER_USE_TO.ToString() + "]";
            }
            else
            {
                UserDataStorage.ApplyReward(UserDataStorage.GetRewardForUseFriensWarlord(), true);
                UserDataStorage.AddCollectedOnLevelReward(UserDataStorage.GetRewardForUseFriensWarlord());
            }
            QuestHandler.GetSignal(global::QuestHandler.QuestSignal.FriendWarlordUsed, null, 1);
            var friend = JalviRo.cachedFriends.Find((LightFriend x) => x.ID == FieldController.instance.friendId);
            if (friend != null)
            {
                friend.canUseWarlord = 0;
            }
        }
        Defeat_Counter_TF.alpha = 0;
        Defeat_Resurrect.GetComponent<UIPanel>().alpha = 0;
        defeatButtonPanel.alpha = 1;
        UserDataStorage.achievements.PVEDefeated++;
        // Fuse is clickable and green only after FuseUnlockLevel is completed; otherwise it is
        // gray and disabled.
        bool isFuseEnabled = UserDataStorage.LevelCompleted(MapLevelDataObscured.FuseUnlockLevel);
        fuseButton.GetComponent<UIImageButton>().isEnabled = isFuseEnabled;
        MyUtil.SetUIButtonSprite(isFuseEnabled ? UIButtonType.GREEN: UIButtonType.GRAY, fuseButton.GetComponent<UIImageButton>(), fuseButtonLabel);
        defeatClose.SetActive(true);
        // Close leaves through a faded transition into OnCloseClicked.
        Common.VoidDelegate onCloseClicked = delegate
        {
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(OnCloseClicked);
        };
        ButtonEventListener.AddFunctionToButton(defeatClose, onCloseClicked);
        ButtonEventListener.AddFunctionToButton(summonButton, OnSummonClicked);
        ButtonEventListener.AddFunctionToButton(evolveButton, OnEvolveClicked);
        ButtonEventListener.AddFunctionToButton(questButton, OnQuestClicked);
        ButtonEventListener.AddFunctionToButton(fuseButton, OnFuseClicked);
        ButtonEventListener.RemoveFunctionFromButton(Defeat_ResurrectButton);
        ItemData.OnResurrectUsed = null;
    }

    /// <summary>
    /// The boss raid defeat closes straight away, with no countdown or navigation step.
    /// </summary>
    private void OnDefeatOkClick()
    {
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(OnCloseClicked);
    }

    /// <summary>
    /// Leaves a defeat. It hides the window, resets level experience, removes field items and
    /// forgets the camp, then calls GoToMap: with this window's name in multiplayer, or with
    /// DefeatConfirmationWindow's name after sending leave events for single player.
    /// </summary>
    private void OnCloseClicked()
    {
        WindowManager.HideWindow(WindowScriptCore<LevelCompletedWindow>.NAME, true);

        UserDataStorage.ResetAllMonstersLevelExp();
        FieldController.instance.deleteAllItemsOnLeave();
        UserDataSaveModule.ForgetCamp();

        if (FieldController.isMultiplayer)
        {
            GoToMap(WindowScriptCore<LevelCompletedWindow>.NAME);
        }
        else
        {
            // Joins the map level fields with underscores, for example "Sector_Level_1_2_3".
            string levelStr =
                (string)UserDataStorage.currentLevel.mapLevel.sector_type + "_" +
                (string)UserDataStorage.currentLevel.mapLevel.type + "_" +
                UserDataStorage.currentLevel.mapLevel.sector_id + "_" +
                UserDataStorage.currentLevel.mapLevel.location_id + "_" +
                UserDataStorage.currentLevel.mapLevel.level_id;
            GA.API.Design.NewEvent("LevelDefeatedLeave:" + levelStr);
            GA.API.Design.NewEvent("LevelLeave:" + levelStr);

            GoToMap(WindowScriptCore<DefeatConfirmationWindow>.NAME);
        }
        MoveMonstersController.SetMoveEnabled(true);

        if (FieldController.isMultiplayer)
        {
            TryFriendPvP_Opponent();
        }

        WindowScriptCore<CollectInfoWindow>.instance.ClearLists();
        SoundManager.ChangeTweenMusic("mus_menu");
        Defeat_Counter_TF.text = String.Empty;
    }

    /// <summary>
    /// Each navigation button closes the defeat screen under a fade and switches 0.05 s later, so
    /// OnCloseClicked's map change runs first.
    /// </summary>
    private void OnSummonClicked()
    {
        Common.VoidDelegate onWindowChange = delegate
        {
            OnCloseClicked();
            Common.VoidDelegate waitForClose = delegate
            {
                ChangeWindowHandler.SwitchToWindow(ChangeWindowHandler.MoveToWindow.Summon);
            };
            Initializer.WaitForProcedure(0.05F, waitForClose);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onWindowChange);
    }

    private void OnFuseClicked()
    {
        Common.VoidDelegate onWindowChange = delegate
        {
            OnCloseClicked();
            Common.VoidDelegate waitForClose = delegate
            {
                ChangeWindowHandler.SwitchToWindow(ChangeWindowHandler.MoveToWindow.Fuse);
            };
            Initializer.WaitForProcedure(0.05F, waitForClose);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onWindowChange);
    }

    private void OnEvolveClicked()
    {
        // Unlike summon and fuse, evolve sets skipOneUnfade before the fade starts.
        WindowManager.instance.skipOneUnfade = true;
        Common.VoidDelegate onWindowChange = delegate
        {
            OnCloseClicked();
            Common.VoidDelegate waitForClose = delegate
            {
                ChangeWindowHandler.SwitchToWindow(ChangeWindowHandler.MoveToWindow.Evolve);
            };
            Initializer.WaitForProcedure(0.05F, waitForClose);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onWindowChange);
    }

    /// <summary>
    /// Quest navigation waits 0.02 s after closing, hides every window except the map, switches
    /// QuestWindow to its quest state, and reconfigures the UI roots 0.5 s later.
    /// </summary>
    private void OnQuestClicked()
    {
        Common.VoidDelegate onHide = delegate
        {
            OnCloseClicked();
            Common.VoidDelegate afterCloseCall = delegate
            {
                WindowManager.HideAllWindows(WindowScriptCore<MapWindow>.NAME, true, false);
                WindowScriptCore<QuestWindow>.instance.ChangeStateToQuest();

                Common.VoidDelegate reconfig = delegate { WindowManager.Reconfig_UI_Roots(); };
                Initializer.WaitForProcedure(0.5f, reconfig);

            };
            Initializer.WaitForProcedure(0.02F, afterCloseCall);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onHide);
    }

    /// <summary>
    /// Registered as ItemData.OnResurrectUsed by InitResurrect. It marks the resurrect so the
    /// countdown's end is ignored, removes the back fade, re-enables battle items and buttons,
    /// reopens the level and hides this window.
    /// </summary>
    private void OnResurrectUsed()
    {
        resurrectUsed = true;
        SetDepthed(false);
        WindowManager.SetBackFadeTweenEnabled(false, 0, 151.0F / 255.0F, 0);
        BattleItemsController.instance.SetBattleItemsEnabled(true);
        FieldController.LevelEnded = false;
        if (!UserDataStorage.FinishedTutorialsContains(25))
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.ITEM_RESURRECT_ON_DEFEAT_USED);
        }
        WindowManager.SetBackFadeTweenEnabled(false, 0, 151.0F / 255.0F, 0);
        WindowManager.HideWindow(WindowScriptCore<LevelCompletedWindow>.NAME, true);
        WindowScriptCore<BattlefieldWindow>.instance.SetAllButtonsEnabled(true);
    }

    /// <summary>
    /// Loads the "resurrect_2" item from the RESURRECT items, which must exist, and fills the
    /// offer. With none in stock the count turns red and the button shows the gem price; otherwise
    /// it shows "#use". It also registers OnResurrectUsed.
    /// </summary>
    private void InitResurrect()
    {
        resurrect_data = UserDataStorage.GetItemsOfType(ItemData.ItemType.RESURRECT, ItemData.ParameterType.NO_PARAMETER).Find(x => x.item_name_id == "resurrect_2");
        bool isNeedToBuy = resurrect_data.count <= 0;
        // For example, a count of 0 and a price of 30 give "[ff0000]x0" and "30[gem]"; a count of
        // 2 gives "x2" and the localized "#use".
        Defeat_ResurrectCount.text = (isNeedToBuy ? "[ff0000]" : string.Empty) + "x" + resurrect_data.count;
        Defeat_ResurrectButtonLabel.text = !isNeedToBuy ? Localization.instance.Get("#use") : resurrect_data.price + "[gem]";
        Defeat_ResurrectIcon.spriteName = resurrect_data.image;
        Defeat_ResurrectIcon.MakePixelPerfect();
        ItemData.OnResurrectUsed = OnResurrectUsed;
    }

    /// <summary>
    /// With stock the item is used directly. With none, it buys one when gems cover the price and
    /// then uses it. Otherwise it pauses the countdown and opens NoMoneyWindow for the missing
    /// gems.
    /// </summary>
    private void OnResurrectClicked()
    {
        if (resurrect_data.count <= 0)
        {
            Debug.Log("resurrect_data.price = " + resurrect_data.price + " UserDataStorage.Gems = " + UserDataStorage.Gems);
            if (resurrect_data.price <= UserDataStorage.Gems)
            {
                UserDataStorage.BuyItemCount(resurrect_data, 1);
            }
            else
            {
                // Going to the bank drops the back fade and depths this window; closing
                // NoMoneyWindow resumes the countdown through ContinueEnumerator.
                Common.VoidDelegate enumeratorContinue = delegate
                {
                    WindowManager.SetBackFadeEnabled(false, 151.0F / 255.0F);
                    SetDepthed(true);
                };
                StopEnumerator();
                WindowScriptCore<NoMoneyWindow>.instance.onToBankAction = enumeratorContinue;
                WindowScriptCore<NoMoneyWindow>.instance.onClose = ContinueEnumerator;
                // Asks for the shortfall, for example a price of 30 with 12 gems asks for 18.
                NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(resurrect_data.price - UserDataStorage.Gems), ContinueEnumerator);
                return;
            }
        }
        // Flags the field as waiting for a resurrect before the item is used. The level music
        // named by the decor then plays again.
        FieldController.instance.waitForResurrect = true;
        resurrect_data.UseItem(null, 1);
        SoundManager.Play(DecorDataHelper.getMusicByName(UserDataStorage.currentLevel.decorName), true, 1000, true, 1f, false, null);
    }

    private void OnRatingButtonClicked()
    {
        RatingWindow.ShowRatingWindow(JalviRo.RatingType.PvP, JalviRo.RatingDurationType.Weekly);
    }

    /// <summary>
    /// Fills the rating text and icon only in multiplayer outside guild matches, when rating points
    /// should be shown and rating is available. Whatever the branch, both objects end deactivated.
    /// </summary>
    private void InitRatingText()
    {
        bool ratingStuff = FieldController.isMultiplayer && JalviRo.ShouldShowJustoGainedRatingPoints() && UserDataStorage.Rating_Available && !JalviRo.AllGuildInfo.InGuildMatch();
        if (ratingStuff)
        {
            JalviRo.RatingType _type = JalviRo.RatingType.PvP;
            int reward = JalviRo.GetPvPRatingForMatch();
            // The sign picks the key. For example, a match rating of -12 uses "#minus_rating_text"
            // with %val% set to "-12".
            string key = reward >= 0 ? "#plus_rating_text" : "#minus_rating_text";
            string text = Localization.instance.Get(key);
            text = text.Replace("%val%", reward.ToString());
            RatingText_TF.text = text;

            string spriteName = EnvRatingPlayer.GetSpriteNameByType(_type);
            RatingButton.SetButtonIcon(spriteName);
        }
        RatingButton.gameObject.SetActive(false);
        RatingText_TF.gameObject.SetActive(false);
    }
    /// <summary>
    /// Refreshes the rating text when the rating arrives while this window is shown.
    /// </summary>
    public static void RecieveRatingCalculated()
    {
        if (LevelCompletedWindow.IsInstantiatedAndShown())
        {
            instance.InitRatingText();
        }
    }

    /// <summary>
    /// Lays out and animates one reward element per non-EXP reward. When collected gold is positive
    /// and a gold booster exists, it adds one extra booster element, taken from an active ticket or
    /// else from a bank item on offer. It then schedules InitHandlers once the last element is in.
    /// </summary>
    private void AnimateRewards(List<LevelReward> _rewards)
    {
        float mainTweenTime = LevelCompletedWindow.HEADER_TWEEN_TIME;
        float headerTweenTime = LevelCompletedWindow.HEADER_TWEEN_TIME;
        // Delay equals the header length minus the time since the reset, held between 0 and the
        // header length. Called at once it is about 1.5 s; server rewards arriving 0.5 s later
        // wait 1.0 s; after 1.5 s they start immediately.
        float delay = Mathf.Max(Mathf.Min(mainTweenTime, headerTweenTime - ((float)(DateTime.Now - timestamp).TotalSeconds)), 0);

        _rewards = _rewards.FindAll(x => x.Type != LevelReward.RewardType.EXP);

        // Looks for an active daily ticket whose bank item includes a LevelGold booster.
        DailyTicketXml activeTicketWithBooster = UserDataBankModule.GetActiveTickets().Find(x => BankDataHelper.GetBankItemByName(x.product_id).boosts.ConvertAll(y => BoostersDataHelper.GetBoosterById(y)).Find(y => y.currentType == BoostersData.BoosterType.LevelGold) != null);
        BankItemData bh_dataFromTicket = null;
        BoostersData booster = null;
        BankItemData bh_data = null;
        BoostersData ticket_booster = null;
        int handtickets = 0;
        if (activeTicketWithBooster == null)
        {
            // Without an active ticket, the first visible bank item offering a LevelGold booster
            // is used for the extra element, and the collected gold element gets no booster data.
            bh_data = BankDataHelper.GetVisibleBankItems().Find(x => x.boosts.ConvertAll(y => BoostersDataHelper.GetBoosterById(y)).Find(y => y.currentType == BoostersData.BoosterType.LevelGold) != null);
            if (bh_data != null)
            {
                ticket_booster = bh_data.boosts.ConvertAll(y => BoostersDataHelper.GetBoosterById(y)).Find(y => y.currentType == BoostersData.BoosterType.LevelGold);
                handtickets = 1;
            }
        }
        else
        {
            bh_dataFromTicket = BankDataHelper.GetBankItemByName(activeTicketWithBooster.product_id);
            booster = bh_dataFromTicket.boosts.ConvertAll(y => BoostersDataHelper.GetBoosterById(y)).Find(y => y.currentType == BoostersData.BoosterType.LevelGold);
            ticket_booster = booster;
            bh_data = bh_dataFromTicket;
            handtickets = bh_data != null ? 1 : 0;
        }

        // The extra element is dropped when no positive collected gold reward exists.
        LevelReward goldbooster = _rewards.Find(x => x.reward_id == "level_gold_reward_collected");
        if (goldbooster == null || goldbooster.quantity <= 0)
        {
            handtickets = 0;
        }

        // All elements share totalNum = count - 1 + handtickets, so the row stays centred whether
        // or not the extra element is added.
        for (int i = 0; i < _rewards.Count; i++)
        {
            // The time booster part is levelGold minus 1, for example 1.25 gives 0.25, and only
            // the collected gold gets it.
            float timeBoosterAdd = _rewards[i].reward_id == "level_gold_reward_collected" ? UserDataStorage.TimeBoosterBonuses.levelGold - 1 : 0;
            CreateAndAnimateReward(_rewards[i], i, _rewards.Count - 1 + handtickets, delay, _rewards[i].reward_id == "level_gold_reward_collected" ? bh_dataFromTicket : null, _rewards[i].reward_id == "level_gold_reward_collected" ? booster : null, -1, false, timeBoosterAdd);
        }

        if (handtickets == 1 && goldbooster != null && goldbooster.quantity > 0)
        {
            // The extra element sits in the last slot and shows the collected gold quantity;
            // hasTicket tells it whether the ticket is active.
            CreateAndAnimateReward(null, _rewards.Count, _rewards.Count - 1 + handtickets, delay, bh_data, ticket_booster, goldbooster.quantity, activeTicketWithBooster != null, UserDataStorage.TimeBoosterBonuses.levelGold - 1);
        }

        // Fires after the last element's start time plus a little. With 3 rewards this is 1.5 ×
        // (3/8 + 1/4) = 0.9375 s plus the delay.
        Initializer.WaitForProcedure(
            HEADER_TWEEN_TIME * (((float)_rewards.Count) * 1.0F / 8.0F + 1.0F / 4.0F) + delay,
            InitHandlers);

        HOTween.To(Victory_RewardsLabel, HEADER_TWEEN_TIME * (1.0F / 8.0F), new TweenParms().
            Prop("alpha", 1).
            Ease(EaseType.Linear).
            Delay(delay));
    }

    /// <summary>
    /// Creates one reward element at its row slot, starting invisible at 3.5 times the prefab
    /// scale. After its turn it shrinks to the prefab scale and fades in over 0.375 s, then plays a
    /// sparkle effect and sound.
    /// </summary>
    private void CreateAndAnimateReward(LevelReward reward, int num, int totalNum, float delay, BankItemData data = null, BoostersData booster = null, int boosterValue = -1, bool hasTicket = false, float timeBoosterVal = 0)
    {
        // Slots are 190 units apart and centred. With totalNum 3, num 0 to 3 give x = -285, -95,
        // 95 and 285.
        Vector3 localPosition = new Vector3((2 * num - totalNum) * 190.0F / 2.0F, 0, 0);
        LevelCompletedReward newRewElem = LevelCompletedReward.CreateReward(reward, Victory_Rewards, localPosition, data, booster, boosterValue, hasTicket, timeBoosterVal);
        newRewElem.GetComponent<UIPanel>().alpha = 0;
        newRewElem.transform.localScale = LevelCompletedReward.RewardPref.transform.localScale * 3.5F;
        Common.VoidDelegate onAllWindowsShowed = delegate
        {
            HOTween.To(newRewElem.transform, HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                Prop("localScale", LevelCompletedReward.RewardPref.transform.localScale).
                Ease(EaseType.Linear));
            HOTween.To(newRewElem.GetComponent<UIPanel>(), HEADER_TWEEN_TIME * (1.0F / 4.0F), new TweenParms().
                Prop("alpha", 1).
                Ease(EaseType.Linear));

            Common.VoidDelegate showEffect = delegate
            {
                SkillEffect.CreateEffect(newRewElem.transform.parent, newRewElem.transform.localPosition, SkillEffect.EffectType.LEVEL_VICTORY_REWARD, true, true);
                SoundManager.Play("int_reward");
            };
            Initializer.WaitForProcedure(HEADER_TWEEN_TIME * (1.0F / 4.0F),
                    showEffect);
        };
        // Starts are staggered 0.1875 s apart after the delay, so num 0 starts at 0.1875 s plus
        // the delay.
        Initializer.WaitForProcedure(
                    HEADER_TWEEN_TIME * ((((float)num + 1) * 1.0F / 8.0F)) + delay,
                    onAllWindowsShowed);
    }

    /// <summary>
    /// False while monster bars may still be animating. OnOkButtonClicked then runs every
    /// stopDelegates entry to snap the bars to their final values.
    /// </summary>
    private bool isAllLevelsShown = true;
    private List<Common.VoidDelegate> stopDelegates = new List<Common.VoidDelegate>();
    /// <summary>
    /// First OK stage. It swaps the reward row for the monster page, shows the monster experience
    /// ticket state, sorts the monsters and lays them out on pages one world width apart. The arrow
    /// handlers slide between pages.
    /// </summary>
    private void ShowMonsterProgress()
    {
        isAllLevelsShown = false;

        Victory_Rewards.gameObject.SetActive(false);
        Victory_Monsters.gameObject.SetActive(true);
        Victory_RewardsLabel.alpha = 0;
        NoRewards_TF.gameObject.SetActive(false);
        // Puts the container back at world x 0, the first page.
        Victory_Monsters.position = new Vector3(0, Victory_Monsters.position.y, Victory_Monsters.position.z);

        victoryMonstersTicket.SetActive(true);

        // Checks for an active ticket with a LevelMonsterExperience booster. Without one it shows
        // the locked offer of the first visible bank item with such a booster, or hides the ticket
        // if none exists.
        DailyTicketXml activeTicketWithBooster = UserDataBankModule.GetActiveTickets().Find(x => BankDataHelper.GetBankItemByName(x.product_id).boosts.FindAll(y => BoostersDataHelper.GetBoosterById(y).currentType == BoostersData.BoosterType.LevelMonsterExperience).Count > 0);
        if (activeTicketWithBooster == null)
        {
            victoryMonstersTicketLock.enabled = true;
            // When locked, the label shifts right by half the lock's scale x to make room for the
            // lock icon; when unlocked it returns to x 0.
            victoryMonstersTicketLabel.transform.localPosition = new Vector3(victoryMonstersTicketLock.transform.localScale.x / 2.0F, victoryMonstersTicketLabel.transform.localPosition.y, victoryMonstersTicketLabel.transform.localPosition.z);
            BankItemData bh_data = BankDataHelper.GetVisibleBankItems().Find(x => x.boosts.FindAll(y => BoostersDataHelper.GetBoosterById(y).currentType == BoostersData.BoosterType.LevelMonsterExperience).Count > 0);
            if (bh_data != null)
            {
                BoostersData ticket_booster = bh_data.boosts.ConvertAll(x => BoostersDataHelper.GetBoosterById(x)).Find(x => x.currentType == BoostersData.BoosterType.LevelMonsterExperience);
                victoryMonstersTicketLabel.text = Localization.instance.Get("#victory_booster_monster_on_level_exp_locked").Replace("%name%", bh_data.GetName()).Replace("%val%", (int)ticket_booster.boostCount + "");
            }
            else
            {
                victoryMonstersTicket.SetActive(false);
            }
        }
        else
        {
            victoryMonstersTicketLock.enabled = false;
            victoryMonstersTicketLabel.transform.localPosition = new Vector3(0, victoryMonstersTicketLabel.transform.localPosition.y, victoryMonstersTicketLabel.transform.localPosition.z);
            BankItemData bh_data = BankDataHelper.GetBankItemByName(activeTicketWithBooster.product_id);
            BoostersData ticket_booster = bh_data.boosts.ConvertAll(x => BoostersDataHelper.GetBoosterById(x)).Find(x => x.currentType == BoostersData.BoosterType.LevelMonsterExperience);
            victoryMonstersTicketLabel.text = Localization.instance.Get("#victory_booster_monster_on_level_exp_unlocked").Replace("%name%", bh_data.GetName()).Replace("%val%", (int)ticket_booster.boostCount + "");
        }

        List<KeyValuePair<MonsterData, MonsterData>> monsterProgress = FieldArmyController.instance.GetMonsterProgress();
        int monstersCount = monsterProgress.Count;
        // Cards per page: (width - 120) / 120, rounded down. A width of 1000 gives 7, and 10
        // monsters need 2 pages. A width below 240 gives 0, which later divisions cannot handle.
        int screenMonsterCount = (int)Mathf.Floor((Initializer.instance.GetWorldWidth() - 120.0F) / MONSTER_GAP);
        int requiredScreens = (monstersCount / screenMonsterCount) + (monstersCount % screenMonsterCount != 0 ? 1 : 0);
        Victory_Monsters_arrowLeft.SetActive(false);
        Victory_Monsters_arrowRight.SetActive(requiredScreens > 1);
        // Previous page: hides both arrows during the 0.4 s slide, then shows left only while
        // pages remain to the left, and always shows right.
        Common.VoidDelegate leadArrow = delegate
        {
            Victory_Monsters_arrowLeft.SetActive(false);
            Victory_Monsters_arrowRight.SetActive(false);
            curMonsterPage--;
            TweenDelegate.TweenCallback onComplete = delegate
            {
                Victory_Monsters_arrowLeft.SetActive(curMonsterPage > 0);
                Victory_Monsters_arrowRight.SetActive(true);
            };
            HOTween.To(Victory_Monsters, 0.4F, new TweenParms().
                Prop("localPosition", Victory_Monsters.localPosition + new Vector3(Initializer.instance.GetWorldWidth(), 0, 0)).
                OnComplete(onComplete));
        };
        // Next page: the mirror of the left arrow. Right stays visible only while curMonsterPage +
        // 1 is less than requiredScreens.
        Common.VoidDelegate rightArrow = delegate
        {
            Victory_Monsters_arrowLeft.SetActive(false);
            Victory_Monsters_arrowRight.SetActive(false);
            curMonsterPage++;
            TweenDelegate.TweenCallback onComplete = delegate
            {
                Victory_Monsters_arrowLeft.SetActive(true);
                Victory_Monsters_arrowRight.SetActive(curMonsterPage + 1 < requiredScreens);
            };
            HOTween.To(Victory_Monsters, 0.4F, new TweenParms().
                Prop("localPosition", Victory_Monsters.localPosition - new Vector3(Initializer.instance.GetWorldWidth(), 0, 0)).
                OnComplete(onComplete));
        };
        ButtonEventListener.AddFunctionToButton(Victory_Monsters_arrowLeft, leadArrow);
        ButtonEventListener.AddFunctionToButton(Victory_Monsters_arrowRight, rightArrow);
        // A fresh list per showing, filled by CreateAndAnimateMonsterProgress.
        stopDelegates = new List<Common.VoidDelegate>();

        // Order: army units not yet at max level, then army units at max level, then monsters not
        // in the army. Max level is judged on Key, the pre-battle data.
        List<KeyValuePair<MonsterData, MonsterData>> sortedByUnitInArmy = new List<KeyValuePair<MonsterData, MonsterData>>(monsterProgress.FindAll(x =>
                    x.Key.level != x.Key.max_level &&
                    FieldArmyController.instance.ArmyUnits.Find(y => y.Data.real_id == x.Value.real_id) != null
            ));
        sortedByUnitInArmy.AddRange(monsterProgress.FindAll(x =>
                    x.Key.level == x.Key.max_level &&
                    FieldArmyController.instance.ArmyUnits.Find(y => y.Data.real_id == x.Value.real_id) != null
            ));
        sortedByUnitInArmy.AddRange(monsterProgress.FindAll(x =>
            FieldArmyController.instance.ArmyUnits.Find(y => y.Data.real_id == x.Value.real_id) == null
        ));
        monsterProgress = sortedByUnitInArmy;

        for (int i = 0; i < monsterProgress.Count; i++)
        {
            int num = i % screenMonsterCount;
            int screen = i / screenMonsterCount;
            // Only the last page uses its own count for centring. With 7 per page and 10 monsters,
            // page 1 has totalNum 2, so cards sit at -120, 0 and 120 plus one world width.
            int totalNum = ((screen + 1) * screenMonsterCount > monsterProgress.Count) ? monsterProgress.Count - screen * screenMonsterCount - 1 : screenMonsterCount - 1;
            CreateAndAnimateMonsterProgress(monsterProgress[i].Key, monsterProgress[i].Value, num, totalNum, screen);
        }

        // After a fixed 3.55 s the bars count as finished, and the OK handler no longer calls the
        // stop delegates.
        Common.VoidDelegate allLevelsShowed = delegate
        {
            isAllLevelsShown = true;
        };
        Initializer.WaitForProcedure(3.55F, allLevelsShowed);
    }

    /// <summary>
    /// Builds one monster card from the before (prevMon) and after (newMon) data. It fades in the
    /// experience gain and, below max level, plays the bar through each level gained. It registers
    /// a stop delegate that jumps to the end state, and clicking the card opens MonsterInfoWindow
    /// unless infoBlocked.
    /// </summary>
    private void CreateAndAnimateMonsterProgress(MonsterData prevMon, MonsterData newMon, int num, int totalNum, int screen)
    {
        GameObject newMonEl = Instantiate(MonsterPref);
        bool fallen = false;
        newMonEl.transform.parent = Victory_Monsters;
        newMonEl.transform.localScale = MonsterPref.transform.localScale;
        newMonEl.transform.localPosition = new Vector3((2 * num - totalNum) * MONSTER_GAP / 2.0F + screen * Initializer.instance.GetWorldWidth(), 0, 0);
        newMonEl.transform.Find("Monster").GetComponent<Monster>().Data = newMon;
        UILabel levelCount = newMonEl.transform.Find("LevelCount").GetComponent<UILabel>();
        UILabel levelNum = newMonEl.transform.Find("LevelNum").GetComponent<UILabel>();
        UILabel expLabel = newMonEl.transform.Find("expCount").GetComponent<UILabel>();
        UILabel fallenLabel = newMonEl.transform.Find("FallenLabel").GetComponent<UILabel>();
        fallenLabel.enabled = fallen;
        if (fallen)
        {
            expLabel.text = string.Empty;
            levelCount.text = string.Empty;
            levelNum.text = prevMon.level + "";
            newMonEl.transform.Find("ProgressBar").gameObject.SetActive(false);
            return;
        }

        // Shows the gain only when positive, for example 340 and 400 give the "#level_ended_exp"
        // text with %exp% set to 60.
        expLabel.text = newMon.Exp - prevMon.Exp > 0 ? Localization.instance.Get("#level_ended_exp").Replace("%exp%", (newMon.Exp - prevMon.Exp) + "") : string.Empty;
        expLabel.alpha = 0;
        // The label appears num × 0.2 s later and rises 20 units over 1 s. It returns early if its
        // transform reads as null.
        Common.VoidDelegate expCountAnimationStarter = delegate
        {
            if (expLabel.transform == null)
            {
                return;
            }
            expLabel.alpha = 1;
            HOTween.To(expLabel.transform, 1, new TweenParms().
                Prop("localPosition", expLabel.transform.localPosition + new Vector3(0, 20, 0)));
        };
        Initializer.WaitForProcedure(num * 0.2f, expCountAnimationStarter);
        levelNum.text = prevMon.level + "";
        levelCount.text = prevMon.level == prevMon.max_level ? Localization.instance.Get("#level_ended_level_max") : string.Empty;
        UISlider slider = newMonEl.transform.Find("ProgressBar").GetComponent<UISlider>();

        // Pushes this window back with SetHided while MonsterInfoWindow is open, and restores it
        // from that window's onHided.
        Common.VoidDelegate monsterClicked = delegate
        {
            if (infoBlocked)
            {
                return;
            }
            Common.VoidDelegate windowCloseCalback = delegate { SetHided(false); };
            SetHided(true);
            MonsterInfoWindow.ShowInfo(newMon, prevMon, false, "#back", false, false, null);
            MonsterInfoWindow.instance.onHided = windowCloseCalback;
        };
        ButtonEventListener.AddFunctionToButton(newMonEl, monsterClicked);

        // A monster already at max level gets a full green bar and no animation or stop delegate.
        if (prevMon.level == prevMon.max_level)
        {
            slider.sliderValue = 1.0F;
            slider.transform.Find("Foreground").GetComponent<UISprite>().color = Color.green;
            return;
        }

        // The bar covers levelDiff - start + end bar lengths in 1.75 s. From 0.4 of level 5 to 0.3
        // of level 7 is 2 - 0.4 + 0.3 = 1.9 bars at 0.92 s each: 0.55 s to the first level-up,
        // 0.92 s for a full bar, then 0.28 s to 0.3.
        int levelDiff = (newMon.level - prevMon.level);
        float oneLevelPauseTime = 1.75F;
        float sliderStartValue = (float)(prevMon.Exp - prevMon.expForPrevLevel) / (float)(prevMon.expForNextLevel - prevMon.expForPrevLevel);
        float sliderEndValue = (float)(newMon.Exp - newMon.expForPrevLevel) / (float)(newMon.expForNextLevel - newMon.expForPrevLevel);
        float levelPauseFreeTime = levelDiff - sliderStartValue + sliderEndValue;
        float oneLevelTime = oneLevelPauseTime / levelPauseFreeTime;
        slider.sliderValue = sliderStartValue;
        TweenDelegate.TweenCallback onTweened = delegate { };
        bool isStopped = false;
        // Jumps to the end state. Killing the slider's tweens stops pending OnComplete callbacks,
        // and isStopped makes any callback already on its way return.
        Common.VoidDelegate stopAll = delegate
        {
            isStopped = true;
            HOTween.Kill(levelNum.transform);
            HOTween.Kill(slider);
            slider.sliderValue = sliderEndValue;
            if (prevMon.level != newMon.level)
            {
                levelNum.text = newMon.level + "";
                levelNum.transform.localScale = new Vector3(30, 30, 1);
                levelCount.text = Localization.instance.Get("#level_ended_level_up_1");
            }
        };
        stopDelegates.Add(stopAll);
        // Recursive step. With no levels left it tweens to the final fraction; otherwise it fills
        // to 1 and, on completion, resets, lowers levelDiff, shows the next level number and calls
        // itself again.
        onTweened = delegate
        {
            if (isStopped)
            {
                return;
            }
            if (levelDiff == 0)
            {
                HOTween.To(slider, oneLevelTime * sliderEndValue, new TweenParms().
                    Prop("sliderValue", sliderEndValue));
            }
            else
            {
                TweenDelegate.TweenCallback onSliderResetTweened = delegate
                {
                    SoundManager.Play("int_levelup");
                    slider.sliderValue = 0;
                    levelDiff--;
                    // newMon.level - levelDiff counts upwards. Going from 5 to 7, the first reset
                    // shows 6 and the second shows 7.
                    levelNum.text = (newMon.level - levelDiff) + "";

                    HOTween.Kill(levelNum.transform);

                    MyUtil.BounceTween(levelNum.transform, 0.3F, "localScale", new Vector3(30.0f, 30.0f, 1.0f), new Vector3(45.0f, 45.0f, 1.0f), 0.0F);

                    // The level-up effect is skipped while MonsterInfoWindow is shown.
                    if (!MonsterInfoWindow.IsInstantiatedAndShown())
                    {
                        SkillEffect.CreateEffect(newMonEl.transform, new Vector3(0, -50, 5), SkillEffect.EffectType.LEVEL_UP, true, true);
                    }

                    levelCount.text = Localization.instance.Get("#level_ended_level_up_1");
                    onTweened();
                };
                // The remaining fill time is proportional to the unfilled part of the bar.
                float timeRamain = 1.0F - slider.sliderValue;
                HOTween.To(slider, oneLevelTime * timeRamain, new TweenParms().
                 Prop("sliderValue", 1).
                 OnComplete(onSliderResetTweened));
            }
        };
        onTweened();
    }

    /// <summary>
    /// Only moves the window along z: -8 while hidden behind another window, -26 otherwise.
    /// </summary>
    private void SetHided(bool hided)
    {
        transform.localPosition = new Vector3(transform.localPosition.x,
            transform.localPosition.y,
            hided ? -8 : -26);
    }

    /// <summary>
    /// Runs once the reward row is in. It builds the rest of the victory flow as a chain of
    /// delegates, each handing over to the next. The chain runs OK click, apply level rewards,
    /// experience window, new level window, reward list, chests, capture window, then quest signals
    /// and GoToMap. Finally it binds the two OK stages.
    /// </summary>
    private void InitHandlers()
    {
        // Keeps only positive contract rewards, then resets the handler, so a later level starts
        // with an empty list.
        List<LevelReward> contracts_etc_rewards =
            ContractHandler
                .instance
                .rewards
                .FindAll(x => x.quantity > 0);
        ContractHandler.instance.RecetRewards();
        // Player experience before any level reward is applied. ApplyLevelRewards compares against
        // it, and the experience window animates from it.
        float ExpBefore = UserDataStorage.Exp;
        float expForNextLevelBefore = UserDataStorage.expForNextLevel();
        float expForPrevLevelBefore = UserDataStorage.expForPrevLevel();

        // Last step. Under a fade, single player records the difficulty on the completion record
        // and fires quest signals by completion count. It applies the remaining level rewards and
        // captured monsters, then calls GoToMap with CaptureInfoWindow's name; multiplayer saves
        // user data.
        Common.VoidDelegate OnAllWindowsShowed = delegate
        {
            Common.VoidDelegate switchWindow = delegate
            {

                BattleItemsController.instance.SetItemsBlocked(false);
                if (!FieldController.isMultiplayer)
                {
                    // Falls back to the current map level when no completion record exists yet.
                    MapLevelDataObscured completedLevel = UserDataStorage.GetCompletedLevel(UserDataStorage.currentLevel.mapLevel, false);
                    if (completedLevel != null)
                    {
                        completedLevel.currentHard = UserDataStorage.currentLevel.mapLevel.currentHard;
                    }
                    else
                    {
                        completedLevel = UserDataStorage.currentLevel.mapLevel;
                    }

                    // A count of 2 or more sends LevelCompletedToGold; 0 sends
                    // LevelCompletedFirstTime; LevelCompleted is sent every time.
                    if (completedLevel.cur_completed_time >= 2)     // completed two times
                    {
                        QuestHandler.GetSignal(QuestHandler.QuestSignal.LevelCompletedToGold, UserDataStorage.currentLevel.mapLevel);
                    }
                    if (completedLevel.cur_completed_time == 0)     // first competion
                    {
                        QuestHandler.GetSignal(QuestHandler.QuestSignal.LevelCompletedFirstTime, UserDataStorage.currentLevel.mapLevel);
                    }
                    QuestHandler.GetSignal(QuestHandler.QuestSignal.LevelCompleted, UserDataStorage.currentLevel.mapLevel);
                    // Guild sector levels of type "Level" also count as raid attacks and mark the
                    // guild level completed.
                    if (UserDataStorage.currentLevel.mapLevel.sector_type == "GuildSector" && UserDataStorage.currentLevel.mapLevel.type == "Level")
                    {
                        QuestHandler.GetSignal(QuestHandler.QuestSignal.RaidAttack);
                        JalviRo.AllGuildInfo.SetGuildLevelCompleted(UserDataStorage.currentLevel.mapLevel);
                    }
                    UserDataStorage.ApplyAllLevelRewards();

                    UserDataStorage.ApplyCaptureMonsters();

                }
                else
                {
                    // Multiplayer victories signal PvPVictory unless the match was free PvP or a
                    // free guild match.
                    if (!(JalviRo.IsFreePvP() || JalviRo.AllGuildInfo.InFreeGuildMatch()))
                    {
                        QuestHandler.GetSignal(QuestHandler.QuestSignal.PvPVictory);
                    }
                }

                TryFriendPvP_Opponent();

                GoToMap(WindowScriptCore<CaptureInfoWindow>.NAME);
                if (FieldController.isMultiplayer)
                {
                    UserDataStorage.SaveCurrentUserData();
                }
            };

            WindowManager.instance.TweenWindowChangeFadeWithDelegate(switchWindow);
        };
        // Runs after the chests. It unblocks the bank and buttons, updates the main sector elite
        // and rainbow counters and sends completion statistics. It then shows captured monsters
        // behind a fade, or calls the capture step directly and re-enables monster moves when
        // nothing was captured.
        Common.VoidDelegate ShowCaptureMonsters = delegate
        {
            TopPanel.bankBlocked = false;
            WindowScriptCore<BattlefieldWindow>.instance.isButtonsBlocked = false;
            // Builds the statistics id, for example EventSector, Special, sector 2, location 4,
            // level 7 gives "Event_Spc_2_4_7".
            string statistic_category = UserDataStorage.currentLevel.mapLevel.sector_type;
            if (statistic_category == "EventSector")
            {
                statistic_category = "Event";
            }
            else if (statistic_category == "GuildSector")
            {
                statistic_category = "Guild";
            }
            else if(statistic_category == "CastleSector")
            {
                statistic_category = "Castle";
            }
            else
            {
                statistic_category = "Sector";
            }

            string statistic_part = UserDataStorage.currentLevel.mapLevel.type;
            if (statistic_part == "Special")
            {
                statistic_part = "Spc";
            }
            else
            {
                statistic_part = "Lev";
            }
            string statistic_level =
                statistic_category + "_" +
                statistic_part + "_" +
                UserDataStorage.currentLevel.mapLevel.sector_id + "_" +
                UserDataStorage.currentLevel.mapLevel.location_id + "_" +
                UserDataStorage.currentLevel.mapLevel.level_id;
            // Main sector single player only. Each counter rises by one per victory until it
            // reaches elite_reduction_min, then stays there. The time is stamped when a counter
            // starts from 0 and again on every victory at the cap.
            if (!FieldController.isMultiplayer && UserDataStorage.currentLevel.mapLevel.sector_type == "Sector")
            {
                if (UserDataStorage.eliteChanceReduction == 0)
                {
                    UserDataStorage.lastEliteReducionTime = UserDataStorage.serverNowTime;
                }
                if (UserDataStorage.eliteChanceReduction >= Constants.elite_reduction_min)
                {
                    UserDataStorage.eliteChanceReduction = Constants.elite_reduction_min;
                    UserDataStorage.lastEliteReducionTime = UserDataStorage.serverNowTime;
                }
                else
                {
                    UserDataStorage.eliteChanceReduction++;
                }

                if (UserDataStorage.rainbowChanceReduction == 0)
                {
                    UserDataStorage.lastRainbowReducionTime = UserDataStorage.serverNowTime;
                }
                if (UserDataStorage.rainbowChanceReduction >= Constants.elite_reduction_min)
                {
                    UserDataStorage.rainbowChanceReduction = Constants.elite_reduction_min;
                    UserDataStorage.lastRainbowReducionTime = UserDataStorage.serverNowTime;
                }
                else
                {
                    UserDataStorage.rainbowChanceReduction++;
                }
            }

            // Full statistics are sent only for a first completion of a main sector "Level" in
            // single player; repeat completions send a shorter event.
            if (StatisticsHelper.STATISTIC_INITED)
            {
                if (levelCompletedFirstTime && UserDataStorage.currentLevel.mapLevel.sector_type == "Sector" && UserDataStorage.currentLevel.mapLevel.type == "Level" && !FieldController.isMultiplayer)
                {
                    if (UserDataStorage.currentLevel.mapLevel == new MapLevelDataObscured(1, 3, 1, "Level", "Sector"))
                    {
                        StatisticsHelper.SendEventToMAT("tutorial_complete");
                        StatisticsHelper.TrySendEventToFacebook("tutorial_complete");
                        StatisticsHelper.SendEventToAppsFlyer("tutorial_complete");
                    }

                    GA.API.Design.NewEvent("LevelCompleting:" + statistic_level);
                    GA.API.Design.NewEvent("Section:Gold:" + statistic_level, (float)UserDataStorage.Gold);
                    GA.API.Design.NewEvent("Section:Gems:" + statistic_level, (float)UserDataStorage.Gems);
                    GA.API.Design.NewEvent("Section:Session:" + statistic_level, (float)StatisticsHelper.CurrentSessionNum);
                    GA.API.Design.NewEvent("Section:Dollars:" + statistic_level, StatisticsHelper.CurrentDolarsSpend);

                    Dictionary<string, string> parametersExported = new Dictionary<string, string>();
                    parametersExported.Add("Level", statistic_level);
                    parametersExported.Add("Gold", UserDataStorage.Gold + "");
                    parametersExported.Add("Gems", UserDataStorage.Gems + "");
                    parametersExported.Add("Session", StatisticsHelper.CurrentSessionNum + "");
                    parametersExported.Add("Dollars", StatisticsHelper.CurrentDolarsSpend + "");
                    GA.API.Design.NewEvent("Section:EnergyBottles:" + statistic_level,
                                           (float)UserDataStorage.AllUserItems.Find(obj => obj.item_name_id == "energy_1").count);
                    GA.API.Design.NewEvent("Section:RageBottles:" + statistic_level,
                                           (float)UserDataStorage.AllUserItems.Find(obj => obj.item_name_id == "rage_1").count);
                    GA.API.Design.NewEvent("Section:ArmyStrength:" + statistic_level,
                                           MonsterDataHelper.GetListMonstersStrength(UserDataStorage.ArmyShallowCopy));
                    parametersExported.Add("EnergyBottles", UserDataStorage.AllUserItems.Find(obj => obj.item_name_id == "energy_1").count + "");
                    parametersExported.Add("RageBottles", UserDataStorage.AllUserItems.Find(obj => obj.item_name_id == "rage_1").count + "");
                    int commonCount = UserDataStorage.GetCurrentArmy().FindAll(obj => obj.rarity == MonsterData.Rarity.COMMON).Count;
                    int uncommonCount = UserDataStorage.GetCurrentArmy().FindAll(obj => obj.rarity == MonsterData.Rarity.UNCOMMON).Count;
                    int rareCount = UserDataStorage.GetCurrentArmy().FindAll(obj => obj.rarity == MonsterData.Rarity.RARE).Count;
                    int ultraCount = UserDataStorage.GetCurrentArmy().FindAll(obj => obj.rarity == MonsterData.Rarity.ULTRA).Count;
                    int epicCount = UserDataStorage.GetCurrentArmy().FindAll(obj => obj.rarity == MonsterData.Rarity.EPIC).Count;
                    int heroicCount = UserDataStorage.GetCurrentArmy().FindAll(obj => obj.rarity == MonsterData.Rarity.HEROIC).Count;
                    int legendaryCount = UserDataStorage.GetCurrentArmy().FindAll(obj => obj.rarity == MonsterData.Rarity.LEGENDARY).Count;
                    GA.API.Design.NewEvent("Section:CommonCount:" + statistic_level, (float)commonCount);
                    GA.API.Design.NewEvent("Section:UncommonCount:" + statistic_level, (float)uncommonCount);
                    GA.API.Design.NewEvent("Section:RareCount:" + statistic_level, (float)rareCount);
                    GA.API.Design.NewEvent("Section:UltraCount:" + statistic_level, (float)ultraCount);
                    GA.API.Design.NewEvent("Section:EpicCount:" + statistic_level, (float)epicCount);
                    GA.API.Design.NewEvent("Section:HeroicCount:" + statistic_level, (float)heroicCount);
                    GA.API.Design.NewEvent("Section:LegendCount:" + statistic_level, (float)legendaryCount);
                    parametersExported.Add("CommonCount", commonCount + "");
                    parametersExported.Add("UncommonCount", uncommonCount + "");
                    parametersExported.Add("RareCount", rareCount + "");
                    parametersExported.Add("UltraCount", ultraCount + "");
                    parametersExported.Add("EpicCount", epicCount + "");
                    parametersExported.Add("HeroicCount", heroicCount + "");
                    parametersExported.Add("LegendCount", legendaryCount + "");
                    int ultraCountMax = UserDataStorage.GetCurrentArmy().FindAll(obj => obj.max_rarity == MonsterData.Rarity.ULTRA).Count;
                    int legendaryCountMax = UserDataStorage.GetCurrentArmy().FindAll(obj => obj.max_rarity == MonsterData.Rarity.LEGENDARY).Count;
                    GA.API.Design.NewEvent("Section:UltraMaxCount:" + statistic_level, (float)ultraCountMax);
                    GA.API.Design.NewEvent("Section:LegendMaxCount:" + statistic_level, (float)legendaryCountMax);
                    parametersExported.Add("UltraMaxCount", ultraCountMax + "");
                    parametersExported.Add("LegendMaxCount", legendaryCountMax + "");
                    GA.API.Design.NewEvent("Section:ItemUsed:" + statistic_level, FieldController.ItemCountOnLevel);
                    parametersExported.Add("ItemUsed", FieldController.ItemCountOnLevel + "");
                    // The item counter is reset once it has been reported, so the next completion
                    // counts from zero.
                    FieldController.ItemCountOnLevel = 0;
                    GA.API.Design.NewEvent("Section:StartedBefore:" + statistic_level, StatisticsHelper.StartedBeforeComplete(UserDataStorage.currentLevel.mapLevel));
                    parametersExported.Add("StartedBefore", StatisticsHelper.StartedBeforeComplete(UserDataStorage.currentLevel.mapLevel) + "");
                    StatisticsHelper.SendFlury("Level_completed", parametersExported);
                }
                else if (UserDataStorage.currentLevel.mapLevel.sector_type == "Sector" && UserDataStorage.currentLevel.mapLevel.type == "Level" && !FieldController.isMultiplayer)
                {
                    GA.API.Design.NewEvent("Section:LateComplete:" + statistic_level);

                    Dictionary<string, string> parametersExported = new Dictionary<string, string>();
                    parametersExported.Add("Level", statistic_level);

                    StatisticsHelper.SendFlury("Level_completed_second_time", parametersExported);
                }
            }
            // Unsummons and resurrects the army before ShowCapture, which later calls
            // OnAllWindowsShowed.
            Common.VoidDelegate OnWindowsChangingTimerCompletion = delegate
            {
                FieldArmyController.instance.CheckForTransformBackAndUnsummonAll ();
                FieldArmyController.instance.ResurrectArmyOnLevelEnd();
                CaptureInfoWindow.ShowCapture(OnAllWindowsShowed);
            };
            if (CaptureInfoWindow.capturedMonsters.Count > 0)
            {
                WindowManager.instance.TweenWindowChangeFadeWithDelegate(OnWindowsChangingTimerCompletion);
                MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.NO_MOVE);
            }
            else
            {
                OnWindowsChangingTimerCompletion();
                MoveMonstersController.SetMoveEnabled(true);
                MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE);
                // Sets CAN_MOVE again 0.01 s later as well as at once.
                Common.VoidDelegate delayCallback = delegate { MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE); };
                Initializer.WaitForProcedure(0.01F, delayCallback);
            }
        };
        // Runs after the reward list. Multiplayer drops premium chests. Chests show behind a fade
        // when any chest, premium chest or recipe exists, and at once otherwise; this window is
        // hidden under a separate fade.
        Common.VoidDelegate ShowAllChests = delegate
        {
            FieldController.StopEffMusic();
            if (FieldController.isMultiplayer)
            {
                CollectInfoWindow.premiumChests = new List<PremiumChestData>();
            }

            Common.VoidDelegate showChests = delegate
            {
                isLevelFinishedShowing = false;
                CollectInfoWindow.showChestsInLevelEnd(ShowCaptureMonsters);
            };

            if (CollectInfoWindow.chests.Count + CollectInfoWindow.premiumChests.Count + CollectInfoWindow.recipes.Count > 0)
            {
                WindowManager.instance.TweenWindowChangeFadeWithDelegate(showChests);
            }
            else
            {
                showChests();
            }
            Common.VoidDelegate windowChange = delegate
            {
                MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE);
                WindowManager.HideWindow(WindowScriptCore<LevelCompletedWindow>.NAME, true);
            };
            WindowManager.instance.TweenWindowChangeFadeWithDelegate(windowChange);
        };
        // Completes the reward list. It adds pal points and, in multiplayer outside guild matches,
        // tournament and rating rewards. RewardWindow then shows the list and continues with
        // ShowAllChests.
        Common.VoidDelegate RewardsToShow =
            delegate
            {
                if (FieldController.instance.pall_points_count > 0)
                {
                    LevelReward pal_point_reward = new LevelReward(LevelReward.RewardType.PALPOINTS, FieldController.instance.pall_points_count);
                    contracts_etc_rewards.Add(pal_point_reward);
                }
                if (FieldController.isMultiplayer)
                {
                    bool inGuildMatch = JalviRo.AllGuildInfo.InGuildMatch();
                    if (!inGuildMatch)
                    {
                        // The tournament reward needs an available PvP tournament that is not
                        // refreshing and a match that should gain tournament points.
                        bool canReceiveTournamentReward = UserDataStorage.HasAvailableTournament(JalviRo.TournamentType.PVP) && !UserDataStorage.TournamentIsRefreshing();
                        bool shouldShowTournament = JalviRo.ShouldGainTournamentPoints();
                        if (canReceiveTournamentReward && shouldShowTournament)
                        {
                            LevelReward tournamentReward = new LevelReward(LevelReward.RewardType.PVP_REWARD_RATING, JalviRo.GetPvPTournamentRatingForMatch());
                            tournamentReward.description = Localization.instance.Get("#pvp_tournament_rating_reward")
                                .Replace("%val%", tournamentReward.quantity.ToString());
                            contracts_etc_rewards.Add(tournamentReward);
                        }

                        bool ratingStuff = UserDataStorage.Rating_Available && JalviRo.ShouldShowJustoGainedRatingPoints();
                        if (ratingStuff)
                        {
                            int reward = JalviRo.GetPvPRatingForMatch();
                            int baseReward = JalviRo.GetPvPRatingBonusForMatch();

                            LevelReward pvpRating = new LevelReward(LevelReward.RewardType.PVP_REWARD_RATING_2, reward);
                            int wins = UserDataStorage.GetRatingWins();
                            int maxWins = Constants.MAX_RATING_WINS_PER_DAY;
                            string val = String.Empty;
                            // With a bonus the text splits the rating into its two parts, for
                            // example 25 with bonus 5 fills %no_bonus% with 20 and %bonus% with 5;
                            // without a bonus it is just 25.
                            if (baseReward == 0)
                            {
                                val = reward.ToString();
                            }
                            else
                            {
                                int raw = reward - baseReward;
                                val = raw + "+" + baseReward;
                                val = Localization.Localize("#rating_bonus_text").Replace("%no_bonus%", raw.ToString()).Replace("%bonus%", baseReward.ToString());
                            }
                            pvpRating.description = Localization.instance.Get("#pvp_rating_reward");
                            pvpRating.description = pvpRating.description.Replace("%val%", val);
                            pvpRating.description = pvpRating.description.Replace("%cur_wins%", wins.ToString());
                            pvpRating.description = pvpRating.description.Replace("%max_wins%", maxWins.ToString());
                            contracts_etc_rewards.Add(pvpRating);
                        }
                    }
                }
                RewardWindow.instance.ShowAllLevelRewards(contracts_etc_rewards,
                                                          ShowAllChests, false, -1,
                                                          false);
                if (MonsterInfoWindow.instance.ShowNewLevelQueue.Count > 0)
                {
                    MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE);
                }
            };
        // Shows NewLevelWindow behind a fade only when it should show, and hands RewardsToShow to
        // it as the next step.
        Common.VoidDelegate ShowPlayerNewLevel =
            delegate
            {
                Common.VoidDelegate showNewLevel =
                    delegate
                    {
                        NewLevelWindow.ShowNewLevel(RewardsToShow);
                    };
                if (NewLevelWindow.ShouldShow())
                {
                    WindowManager.instance.TweenWindowChangeFadeWithDelegate(showNewLevel);
                }
                else
                {
                    showNewLevel();
                }
                MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE);
                if (CaptureInfoWindow.IsInstantiatedAndShown())
                {
                    MonsterActionBehaviour<InfoBehaviour>.instance.SetActionAllowed(true);
                }
            };
        // Opens the experience window with the values captured before the rewards, then continues
        // with ShowPlayerNewLevel.
        Common.VoidDelegate ExperienceUpShowing =
            delegate
            {
                ExperienceUpWindow.showExperienceUpWindow(ShowPlayerNewLevel,
                                   ExpBefore,
                                   expForNextLevelBefore,
                                   expForPrevLevelBefore);
            };
        // For a level not yet completed, localizes each stringed reward's description with
        // %sector% and %location% and adds it to the list. The experience window is skipped when
        // player experience has not changed.
        Common.VoidDelegate ApplyLevelRewards =
            delegate
            {
                if (!UserDataStorage.LevelCompleted(UserDataStorage.currentLevel.mapLevel))
                {
                    for (int i = 0;
                         i < UserDataStorage.currentLevel.StringedRewards.Count;
                         i++)
                    {
                        UserDataStorage.currentLevel.StringedRewards[i].Key.description =
                            Localization
                            .instance
                            .Get(UserDataStorage.currentLevel.StringedRewards[i].Value)
                            .Replace("%sector%",
                                Localization
                                .instance
                                .Get("#sector_" + UserDataStorage.currentLevel.mapLevel.sector_id + "_name"))
                            .Replace("%location%", Localization.instance.Get("#" + UserDataStorage.currentLevel.mapLevel.type.ToString().ToLower() + "_" +UserDataStorage.currentLevel.mapLevel.sector_id + "_" + UserDataStorage.currentLevel.mapLevel.location_id + "_name"));

                        contracts_etc_rewards.Add(UserDataStorage.currentLevel.StringedRewards[i].Key);
                    }
                }
                if (ExpBefore != UserDataStorage.Exp)
                {
                    ExperienceUpShowing();
                }
                else
                {
                    RewardsToShow();
                }

            };
        // Second OK stage. It blocks monster info, snaps any running bars, and builds and applies
        // the level rewards: locally in single player, through RewardWindow for multiplayer strike
        // rewards. Both paths continue with ApplyLevelRewards, and the handler finally unbinds the
        // OK button.
        Common.VoidDelegate OnOkButtonClicked =
            delegate
            {
                infoBlocked = true;
                if (!isAllLevelsShown)
                {
                    foreach (Common.VoidDelegate stopDelegate in stopDelegates)
                    {
                        stopDelegate();
                    }
                    isAllLevelsShown = true;
                }
                SetHided(true);
                WindowManager.restoreBackFadePos();

                // Same selection and EXP scaling as the reward row in ShowLevelCompleted, applied
                // here to a new list.
                List<LevelReward> levelRewards;
                if (!FieldController.isMultiplayer)
                {
                    bool levelWasCompleted = UserDataStorage.LevelCompleted(UserDataStorage.currentLevel.mapLevel);
                    levelRewards = levelWasCompleted ? UserDataStorage.currentLevel.Rewards.FindAll(obj => obj.Type == LevelReward.RewardType.GOLD) : UserDataStorage.currentLevel.Rewards.ConvertAll(x => x.Clone());
                    foreach (LevelReward rew in levelRewards)
                    {
                        if (rew.Type == LevelReward.RewardType.EXP)
                        {
                            rew.quantity = (int)(rew.quantity * (UserDataStorage.boosterBonuses.levelPlayerExperience + UserDataStorage.TimeBoosterBonuses.levelPlayerExperience - 1.0F));
                        }

                    }
                }
                else
                {
                    // Multiplayer applies only the strike entries; the win entries were applied
                    // when they arrived.
                    levelRewards = AllRewards.FindAll(obj => obj.Pvp_Subtype == PVPRemoteRewardSubtype.strike);
                }

                UserDataStorage.SetLastVictoryTime(FieldController.isMultiplayer);
                // Single player adds the gem and scaled EXP rewards for the current difficulty
                // whenever they are positive, applies every reward, then continues directly.
                if (!FieldController.isMultiplayer)
                {
                    LevelInfoData levelInfo = LevelInfoDataHelper.GetLevelInfoData(UserDataStorage.currentLevel.mapLevel);
                    LevelReward gem_reward_for_hard = levelInfo.GetGemRewardForHardType(UserDataStorage.currentLevel.mapLevel.currentHard);
                    if (gem_reward_for_hard != null && gem_reward_for_hard.quantity > 0)
                    {
                        levelRewards.Add(gem_reward_for_hard);
                    }
                    LevelReward exp_reward_for_hard = levelInfo.GetExpRewardForHardType(UserDataStorage.currentLevel.mapLevel.currentHard);
                    if (exp_reward_for_hard != null && exp_reward_for_hard.quantity > 0)
                    {
                        exp_reward_for_hard.quantity = (int)(exp_reward_for_hard.quantity * (UserDataStorage.boosterBonuses.levelPlayerExperience + UserDataStorage.TimeBoosterBonuses.levelPlayerExperience - 1.0F));
                        levelRewards.Add(exp_reward_for_hard);
                    }
                    foreach (LevelReward reward in levelRewards)
                    {
                        UserDataStorage.ApplyLevelReward(reward);
                    }
                    ApplyLevelRewards();
                }
                else
                {
                    RewardWindow.instance.ShowAllLevelRewards(levelRewards, ApplyLevelRewards, !FieldController.isMultiplayer, FieldController.isMultiplayer ? 0 : -1, false);
                }

                if (!FieldController.isMultiplayer)
                {
                    // Recomputed after the rewards are applied and read later by
                    // ShowCaptureMonsters' statistics.
                    levelCompletedFirstTime = !UserDataStorage.LevelCompleted(UserDataStorage.currentLevel.mapLevel);
                }
                MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE);
                if (!FieldController.isMultiplayer && levelCompletedFirstTime && UserDataStorage.currentLevel.mapLevel.sector_type == "Sector")
                {
                    StatisticsHelper.SendGameProgress("LevelCompleted_" +
                                                      UserDataStorage.currentLevel.mapLevel.type + "_" +
                                                      UserDataStorage.currentLevel.mapLevel.sector_id + "_" +
                                                      UserDataStorage.currentLevel.mapLevel.location_id + "_" +
                                                      UserDataStorage.currentLevel.mapLevel.level_id);
                }
                CheatButtonListener.EnableHUD (true);
                WindowManager.instance.SetCinemaFadeEnabled(false, 0.0F, null);
                ButtonEventListener.RemoveFunctionFromButton(Victory_okButton);

            };

        // Reached at the end of AnimateRewards' wait. levelCompletedFirstTime is cleared here and
        // set again only in single player.
        isLevelFinishedShowing = true;
        levelCompletedFirstTime = false;
        TopPanel.instance.depthEnabled(true);
        // First OK stage: turns off auto-complete, shows monster progress, and binds the second
        // stage to the same button.
        Common.VoidDelegate onOkClicked = delegate
        {
            FieldController.SetAutoCompeteLevel(false, false);
            FieldController.SetSoftAutoCompleteLevel(false);
            ShowMonsterProgress();
            ButtonEventListener.AddFunctionToButton(Victory_okButton, OnOkButtonClicked);
        };
        ButtonEventListener.AddFunctionToButton(Victory_okButton, onOkClicked);
        Victory_okButton.SetActive(true);
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.DISABLE_ALL_MODE);
    }



    /// <summary>
    /// Restores the description shower and resets the window's z so the next showing starts in
    /// front.
    /// </summary>
    public override void Hide()
    {
        TopPanel.instance.SetDescriptionShowerState(true);
        base.Hide();
        SetHided(false);
    }

    /// <summary>
    /// Hides CaptureInfoWindow first when it is open, then shows this window.
    /// </summary>
    public override void Show()
    {
        if (CaptureInfoWindow.IsInstantiatedAndShown())
        {
            WindowManager.HideWindow(WindowScriptCore<CaptureInfoWindow>.NAME, true);
        }
        base.Show();
    }
}
