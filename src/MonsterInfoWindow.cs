/*
 * Drives a monster information window: it fills labels, icons, stars, an experience bar and
 * per-stat values for one monster, or compares a monster against an older copy of itself. Static
 * ShowInfo and ShowNewLevelInfo show the window and then call InitAll, which calls UpdateSkill and
 * InitMonsterStats; InitMonsterStats works out stat differences and SetStats writes them to the
 * labels. UI children are looked up by path through lazily cached properties. Level-up screens
 * wait in ShowNewLevelQueue, and tryShowNextWin steps through them when the back button is
 * pressed. AnimateExpBarProgress schedules timed steps that replay experience gained level by
 * level and orb by orb. The back button is rebound between closing, advancing the queue and
 * skipping the animation, depending on which flow is active.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class MonsterInfoWindow : WindowScriptCore<MonsterInfoWindow>
{
	/// <summary>
	/// Recomputed in Show from the screen size. It is applied to the back button collider whenever
	/// an old monster is compared with a new one, so the collider then covers a screen-sized area.
	/// </summary>
	public Vector3 bigBackColliderSize;

	public Vector3 bigBackColliderCenter;

	/// <summary>
	/// Filled the first time NewMonster_TF is read. It is the origin that TweenLabel uses when it
	/// animates the new-monster label.
	/// </summary>
	private Vector3 NewMonsterPosition;

	private UILabel _NewMonster_TF;

	public GameObject leftButton;

	public GameObject rightButton;

	/// <summary>
	/// Size and center applied to the back button collider in the plain single-monster view,
	/// replacing the screen-sized comparison values.
	/// </summary>
	private Vector3 normalBackColliderSize = new Vector3(228f, 61f, 0f);

	private Vector3 normalBackColliderCenter = new Vector3(0f, 0f, -5f);

	/// <summary>
	/// Each entry shows one level-up screen. The head entry is the screen currently on display and
	/// stays in the list until tryShowNextWin removes it. AddNewLevelDelegate appends entries, and
	/// ResetNewLevelQueue swaps in a new empty list.
	/// </summary>
	public List<Common.VoidDelegate> ShowNewLevelQueue = new List<Common.VoidDelegate>();

	/// <summary>
	/// Index into the monster's skills after skill ids 10000, 10001 and 10002 and set skills are
	/// filtered out. ShowInfo resets it to 0, and the arrow handlers wrap it around the ends of the
	/// filtered list.
	/// </summary>
	private int curSkill;

	/// <summary>
	/// Local positions of the pedestal sprite. InitAll first applies the normal one and switches to
	/// the boss one only for BOSS-class monsters.
	/// </summary>
	private Vector3 PODSTAVKA_POSITION = new Vector3(-125.5f, -42.5f, 0f);

	private Vector3 PODSTAVKA_BOSS_POSITION = new Vector3(-125.5f, -55f, 0f);

	private Vector3 LevelUpPosition;

	private Vector3 LevelUpLocalScale;

	private UILabel _LevelUp_TF;

	private Vector3 orbAddedPosition;

	private Vector3 orbAddedLocalScale;

	private UILabel _orbAddedTf;

	public UILabel becomeEliteLabel;

	private BoxCollider backCollider;

	private ButtonListener buttonListener;

	/// <summary>
	/// X positions of the two small fire effects for the normal and the boss layouts. InitAll
	/// resets to the normal pair on every call.
	/// </summary>
	private float L_FIRE_NORM_X = -216.1958f;

	private float L_FIRE_BOSS_X = -239.441f;

	private float R_FIRE_NORM_X = -34.56033f;

	private float R_FIRE_BOSS_X = -13.89792f;

	private static Color GREEN_COLOR = Color.green;

	private static Color RED_COLOR = Color.red;

	private static Color NORMAL_STAT_COLOR = new Color(1f, 0.8627451f, 0.49411765f, 1f);

	private static Color MAIN_STAT_COLOR = new Color(0.32156864f, 0.7529412f, 0f, 1f);

	/// <summary>
	/// Timings for TweenLabel, all multiplied by its timeMultupl argument. The clone fades in for
	/// 0.3s and then waits 0.5s. It then fades out over 0.4s while rising by TWEEN_OUT_SHIFT. It
	/// starts at 1.8 times its target scale and at alpha 0.5.
	/// </summary>
	private static float TWEEN_LABEL_IN_TIME = 0.3f;

	private static float BETWEEN_STATS_DELAY = 0.1f;

	private static float TWEEN_LABEL_DELAY = 0.5f;

	private static float TWEEN_LABEL_OUT_TIME = 0.4f;

	private static float TWEEN_LABEL_SIZE_MULT = 1.8f;

	private static float TWEEN_LABEL_START_ALPHA = 0.5f;

	private static Vector3 TWEEN_OUT_SHIFT = new Vector3(0f, 70f, 0f);

	private GameObject _backButton;

	private GameObject _closeButton;

	private GameObject _findButton;

	private UILabel _MonsterName_TF;

	private UILabel _MonsterLevel_Diff_TF;

	private UILabel _MonsterExp_TF;

	private UILabel _Skill_Name;

	private UILabel _SkillDescr_TF;

	private UILabel _MonsterSkillInfo_TF;

	private UISlider _MonsterExp_Bar;

	private UILabel __MonsterClassTF;

	private UILabel __MonsterEvoClassTF;

	private UILabel _EvoMaterialTF;

	private GameObject _MonsterPlusIndicator;

	private RarityContainer _MonsterRarContainer;

	private Dictionary<string, UILabel> _Plus_Stats_TFs;

	private Dictionary<string, UILabel> _Stats_Labels;

	private Dictionary<string, UISprite> _Stats_Icons;

	private Dictionary<string, UILabel> _Stat_TFs;

	private Monster _Monster_Obj;

	private string[] stat_names = new string[6] { "Attack", "Defence", "HP", "Range", "Regen", "Speed" };

	private UILabel _backLabel;

	private UIPanel _curentAuras;

	private List<UISprite> _EvolutionStars;

	private UIPanel _EvolutionSteps;

	private UISprite _Podstavka;

	private GameObject _paramMultiplierContainer;

	private UILabel _paramMultiplierValue;

	/// <summary>
	/// The last horizontal shift given to the evolution stars. InitAll subtracts it before applying
	/// a new shift, so the row does not drift when the window is filled again.
	/// </summary>
	private float _starDelta;

	public Common.VoidDelegate onHided;

	/// <summary>
	/// Set by UpdateSkill to 0 when a skill info line exists and to 30 when it is empty. Resize
	/// subtracts it from the skill description's y position.
	/// </summary>
	private float SkillInfoExistenShift;

	public Transform left;

	public Transform frame2;

	public Transform frame;

	public Transform rightBG;

	public Transform monsterBarExp;

	public Transform MonsterBarBG;

	public Transform beveled;

	public Transform stats;

	public Transform skillBG;

	public Transform skillDescr;

	/// <summary>
	/// Callback to run once every queued level-up screen has been shown. While it is non-null,
	/// FinishAnimating binds the back button to tryShowNextWin instead of closing the window.
	/// </summary>
	private Common.VoidDelegate OnAllNewLevelsShowed;

	/// <summary>
	/// Resolves the child by path under this window on first access and caches it. On that first
	/// access it also records the label's starting local position for later tweens.
	/// </summary>
	private UILabel NewMonster_TF
	{
		get
		{
			if (_NewMonster_TF == null)
			{
				_NewMonster_TF = transform.Find("Left/NewMonster_TF").GetComponent<UILabel>();
				NewMonsterPosition = _NewMonster_TF.transform.localPosition;
			}
			return _NewMonster_TF;
		}
	}

	private UILabel LevelUp_TF
	{
		get
		{
			if (_LevelUp_TF == null)
			{
				_LevelUp_TF = transform.Find("Left/LevelUp_TF").GetComponent<UILabel>();
				LevelUpPosition = _LevelUp_TF.transform.localPosition;
				LevelUpLocalScale = _LevelUp_TF.transform.localScale;
			}
			return _LevelUp_TF;
		}
	}

	private UILabel orbAddedTf
	{
		get
		{
			if (_orbAddedTf == null)
			{
				_orbAddedTf = transform.Find("Left/OrbAdded_TF").GetComponent<UILabel>();
				orbAddedPosition = _LevelUp_TF.transform.localPosition;
				orbAddedLocalScale = _LevelUp_TF.transform.localScale;
			}
			return _orbAddedTf;
		}
	}

	/// <summary>
	/// Getting the back button also caches its BoxCollider and ButtonListener. backCollider and
	/// buttonListener are therefore unset until this property has been read once; Show reads it
	/// before any callback uses them.
	/// </summary>
	private GameObject backButton
	{
		get
		{
			if (_backButton == null)
			{
				_backButton = transform.Find("Right/BackButton").gameObject;
				backCollider = _backButton.GetComponent<BoxCollider>();
				buttonListener = _backButton.GetComponent<ButtonListener>();
			}
			return _backButton;
		}
	}

	private GameObject closeButton
	{
		get
		{
			if (_closeButton == null)
			{
				_closeButton = transform.Find("TopRight/Button_Close").gameObject;
			}
			return _closeButton;
		}
	}

	private GameObject findButton
	{
		get
		{
			if (_findButton == null)
			{
				_findButton = transform.Find("Left/FindButton").gameObject;
			}
			return _findButton;
		}
	}

	private UILabel MonsterName_TF
	{
		get
		{
			if (_MonsterName_TF == null)
			{
				_MonsterName_TF = transform.Find("Right/MonsterName_TF").GetComponent<UILabel>();
			}
			return _MonsterName_TF;
		}
	}

	private UILabel MonsterLevel_Diff_TF
	{
		get
		{
			if (_MonsterLevel_Diff_TF == null)
			{
				_MonsterLevel_Diff_TF = transform.Find("Right/MonsterLevel_Diff_TF").GetComponent<UILabel>();
			}
			return _MonsterLevel_Diff_TF;
		}
	}

	private UILabel MonsterExp_TF
	{
		get
		{
			if (_MonsterExp_TF == null)
			{
				_MonsterExp_TF = transform.Find("Right/Exp_TF").GetComponent<UILabel>();
			}
			return _MonsterExp_TF;
		}
	}

	private UILabel SkillName_TF
	{
		get
		{
			if (_Skill_Name == null)
			{
				_Skill_Name = transform.Find("Right/MonserSkill/SkillName_TF").GetComponent<UILabel>();
			}
			return _Skill_Name;
		}
	}

	private UILabel SkillDescr_TF
	{
		get
		{
			if (_SkillDescr_TF == null)
			{
				_SkillDescr_TF = transform.Find("Right/MonserSkill/SkillDescr_TF").GetComponent<UILabel>();
			}
			return _SkillDescr_TF;
		}
	}

	private UILabel MonsterSkillInfo_TF
	{
		get
		{
			if (_MonsterSkillInfo_TF == null)
			{
				_MonsterSkillInfo_TF = transform.Find("Right/MonserSkill/SkillInfo_TF").GetComponent<UILabel>();
			}
			return _MonsterSkillInfo_TF;
		}
	}

	private UISlider MonsterExp_Bar
	{
		get
		{
			if (_MonsterExp_Bar == null)
			{
				_MonsterExp_Bar = transform.Find("Right/MonserBar_EXP").GetComponent<UISlider>();
			}
			return _MonsterExp_Bar;
		}
	}

	private UILabel _MonsterClassTF
	{
		get
		{
			if (__MonsterClassTF == null)
			{
				__MonsterClassTF = transform.Find("Right/MonsterClass_TF").GetComponent<UILabel>();
			}
			return __MonsterClassTF;
		}
	}

	private UILabel _MonsterEvoClassTF
	{
		get
		{
			if (__MonsterEvoClassTF == null)
			{
				__MonsterEvoClassTF = transform.Find("Right/MonsterEvoClass_TF").GetComponent<UILabel>();
			}
			return __MonsterEvoClassTF;
		}
	}

	private UILabel EvoMaterialTF
	{
		get
		{
			if (_EvoMaterialTF == null)
			{
				_EvoMaterialTF = transform.Find("Left/EvoMaterialTF").GetComponent<UILabel>();
			}
			return _EvoMaterialTF;
		}
	}

	private GameObject MonsterPlusIndicator
	{
		get
		{
			if (_MonsterPlusIndicator == null)
			{
				_MonsterPlusIndicator = transform.Find("Left/MonsterContainer/MonsterPlusIndicator").gameObject;
			}
			return _MonsterPlusIndicator;
		}
	}

	private RarityContainer MonsterRarContainer
	{
		get
		{
			if (_MonsterRarContainer == null)
			{
				_MonsterRarContainer = transform.Find("Left/MonsterContainer/RarityContainer").GetComponent<RarityContainer>();
			}
			return _MonsterRarContainer;
		}
	}

	/// <summary>
	/// Builds all four per-stat dictionaries together, keyed by stat_names. _Plus_Stats_TFs and
	/// _Stats_Labels have no getter of their own, so reading this property or Stat_TFs first is
	/// what fills them.
	/// </summary>
	private Dictionary<string, UISprite> Stats_Icons
	{
		get
		{
			// Every stat child must contain Stat_Tf, Stat_Diff_Tf, Stat_Label and StatIcon. An
			// emptied dictionary triggers a full rebuild of all four.
			if (_Stats_Icons == null || _Stat_TFs.Count == 0)
			{
				_Stat_TFs = new Dictionary<string, UILabel>();
				_Plus_Stats_TFs = new Dictionary<string, UILabel>();
				_Stats_Labels = new Dictionary<string, UILabel>();
				_Stats_Icons = new Dictionary<string, UISprite>();
				Transform statsRoot = base.transform.Find("Right/MonsterStats");
				for (int i = 0; i < stat_names.Length; i++)
				{
					UILabel statLabel = statsRoot.Find(stat_names[i] + "/Stat_Tf").GetComponent<UILabel>();
					UILabel diffLabel = statsRoot.Find(stat_names[i] + "/Stat_Diff_Tf").GetComponent<UILabel>();
					UILabel nameLabel = statsRoot.Find(stat_names[i] + "/Stat_Label").GetComponent<UILabel>();
					UISprite icon = statsRoot.Find(stat_names[i] + "/StatIcon").GetComponent<UISprite>();
					_Stat_TFs.Add(stat_names[i], statLabel);
					_Plus_Stats_TFs.Add(stat_names[i], diffLabel);
					_Stats_Labels.Add(stat_names[i], nameLabel);
					_Stats_Icons.Add(stat_names[i], icon);
				}
			}
			return _Stats_Icons;
		}
	}

	/// <summary>
	/// Same rebuild as Stats_Icons, reached through the value-label dictionary. Both getters
	/// recreate every dictionary, so the two stay in step.
	/// </summary>
	private Dictionary<string, UILabel> Stat_TFs
	{
		get
		{
			if (_Stat_TFs == null || _Stat_TFs.Count == 0)
			{
				_Stat_TFs = new Dictionary<string, UILabel>();
				_Plus_Stats_TFs = new Dictionary<string, UILabel>();
				_Stats_Labels = new Dictionary<string, UILabel>();
				_Stats_Icons = new Dictionary<string, UISprite>();
				Transform statsRoot = base.transform.Find("Right/MonsterStats");
				for (int i = 0; i < stat_names.Length; i++)
				{
					UILabel statLabel = statsRoot.Find(stat_names[i] + "/Stat_Tf").GetComponent<UILabel>();
					UILabel diffLabel = statsRoot.Find(stat_names[i] + "/Stat_Diff_Tf").GetComponent<UILabel>();
					UILabel nameLabel = statsRoot.Find(stat_names[i] + "/Stat_Label").GetComponent<UILabel>();
					UISprite icon = statsRoot.Find(stat_names[i] + "/StatIcon").GetComponent<UISprite>();
					_Stat_TFs.Add(stat_names[i], statLabel);
					_Plus_Stats_TFs.Add(stat_names[i], diffLabel);
					_Stats_Labels.Add(stat_names[i], nameLabel);
					_Stats_Icons.Add(stat_names[i], icon);
				}
			}
			return _Stat_TFs;
		}
	}

	private Monster Monster_Obj
	{
		get
		{
			if (_Monster_Obj == null)
			{
				_Monster_Obj = transform.Find("Left/MonsterContainer/MonsterImg").GetComponent<Monster>();
			}
			return _Monster_Obj;
		}
	}

	private UILabel backLabel
	{
		get
		{
			if (_backLabel == null)
			{
				_backLabel = backButton.transform.Find("BackLabel").GetComponent<UILabel>();
			}
			return _backLabel;
		}
	}

	private UIPanel curentAuras
	{
		get
		{
			if (_curentAuras == null)
			{
				_curentAuras = transform.Find("Left/CurentAuras").GetComponent<UIPanel>();
			}
			return _curentAuras;
		}
	}

	/// <summary>
	/// Collects one sprite per child of EvolutionSteps, named Star_1 to Star_N in order. The list
	/// is rebuilt when it is empty.
	/// </summary>
	private List<UISprite> EvolutionStars
	{
		get
		{
			if (_EvolutionStars == null || _EvolutionStars.Count == 0)
			{
				_EvolutionStars = new List<UISprite>();
				Transform stepsRoot = base.transform.Find("Left/MonsterContainer/EvolutionSteps");
				for (int i = 0; i < stepsRoot.childCount; i++)
				{
					UISprite star = stepsRoot.Find("Star_" + (i + 1)).GetComponent<UISprite>();
					_EvolutionStars.Add(star);
				}
			}
			return _EvolutionStars;
		}
	}

	private UIPanel EvolutionSteps
	{
		get
		{
			if (_EvolutionSteps == null)
			{
				_EvolutionSteps = transform.Find("Left/MonsterContainer/EvolutionSteps").GetComponent<UIPanel>();
			}
			return _EvolutionSteps;
		}
	}

	private UISprite Podstavka
	{
		get
		{
			if (_Podstavka == null)
			{
				_Podstavka = transform.Find("Left/podstavk").GetComponent<UISprite>();
			}
			return _Podstavka;
		}
	}

	private GameObject paramMultiplierContainer
	{
		get
		{
			return _paramMultiplierContainer ?? (_paramMultiplierContainer = transform.Find("Left/MonsterContainer/ParamMultiplierContainer").gameObject);
		}
	}

	private UILabel paramMultiplierValue
	{
		get
		{
			return _paramMultiplierValue ?? (_paramMultiplierValue = transform.Find("Left/MonsterContainer/ParamMultiplierContainer/Multiplier").GetComponent<UILabel>());
		}
	}

	/// <summary>
	/// Hooks the two skill arrows. ShowInfo shows them only when at least two skills pass the
	/// filter.
	/// </summary>
	private void Start()
	{
		ButtonEventListener.AddFunctionToButton(leftButton, OnLeftSkill);
		ButtonEventListener.AddFunctionToButton(rightButton, OnRightSkill);
	}

	/// <summary>
	/// Steps back through the filtered skills and wraps from the first to the last. For example,
	/// with 3 eligible skills, index 0 becomes -1 and is then reset to 2.
	/// </summary>
	private void OnLeftSkill()
	{
		curSkill--;
		if (curSkill < 0)
		{
			curSkill = Monster_Obj.Data.Skills.FindAll((SkillData x) => x.skill_id != 10000 && x.skill_id != 10001 && x.skill_id != 10002 && !x.isFromSet).Count - 1;
		}
		UpdateSkill();
	}

	/// <summary>
	/// Steps forward and wraps past the end. For example, with 3 eligible skills, index 2 becomes
	/// 3, which is not below the count, so it resets to 0.
	/// </summary>
	private void OnRightSkill()
	{
		curSkill++;
		if (curSkill >= Monster_Obj.Data.Skills.FindAll((SkillData x) => x.skill_id != 10000 && x.skill_id != 10001 && x.skill_id != 10002 && !x.isFromSet).Count)
		{
			curSkill = 0;
		}
		UpdateSkill();
	}

	/// <summary>
	/// Writes the name, description and parenthesised info line for the skill at curSkill. It uses
	/// the same id and set filter as the arrows, so the index matches their wrapping. It reads
	/// Monster_Obj.Data, so InitAll must assign the data before calling this.
	/// </summary>
	private void UpdateSkill()
	{
		SkillData skillData = Monster_Obj.Data.Skills.FindAll((SkillData x) => x.skill_id != 10000 && x.skill_id != 10001 && x.skill_id != 10002 && !x.isFromSet)[curSkill];
		string text = skillData.GetName();
		// When the monster has an active skill with activateTurns above 0, the name is inserted
		// into the localized active-skill template through %skill_name%; otherwise the plain name
		// is shown.
		SkillName_TF.text = ((Monster_Obj.Data.hasActiveSkill && Monster_Obj.Data.getActiveSkill().activateTurns > 0) ? Localization.instance.Get("#skill_name_active").Replace("%skill_name%", text) : text);
		SkillDescr_TF.text = skillData.GetDescription(Monster_Obj.Data);
		// Builds the info text piece by piece. A comma separator is added only when something
		// already follows the opening parenthesis. For example, a trigger text plus a chance
		// description gives "(trigger, chance)".
		MonsterSkillInfo_TF.text = "(";
		MonsterSkillInfo_TF.text += skillData.GetTriggerText();
		if (skillData.ShouldShowOnlyChanceInfo())
		{
			if (MonsterSkillInfo_TF.text != "(")
			{
				MonsterSkillInfo_TF.text += ", ";
			}
			MonsterSkillInfo_TF.text += skillData.GetOnlyChanceDescription();
		}
		if (skillData.startActingTurns > 0)
		{
			if (MonsterSkillInfo_TF.text != "(")
			{
				MonsterSkillInfo_TF.text += ", ";
			}
			MonsterSkillInfo_TF.text += skillData.GetOnlyDelayDescription();
		}
		if (skillData.endActingTurns > 0)
		{
			if (MonsterSkillInfo_TF.text != "(")
			{
				MonsterSkillInfo_TF.text += ", ";
			}
			MonsterSkillInfo_TF.text += skillData.GetOnlyEndsDescription();
		}
		if (skillData.moduleActingTurns > 0)
		{
			if (MonsterSkillInfo_TF.text != "(")
			{
				MonsterSkillInfo_TF.text += ", ";
			}
			MonsterSkillInfo_TF.text += skillData.GetOnlyModuleDescription();
		}
		// If nothing meaningful follows the parenthesis, the info label is cleared and the 30-unit
		// shift is recorded for Resize.
		if (MonsterSkillInfo_TF.text != "(" && MonsterSkillInfo_TF.text != "(, ")
		{
			MonsterSkillInfo_TF.text += ")";
			SkillInfoExistenShift = 0f;
		}
		else
		{
			MonsterSkillInfo_TF.text = string.Empty;
			SkillInfoExistenShift = 30f;
		}
	}

	/// <summary>
	/// Runs every frame. On Android, releasing the Escape key while this is the only open window
	/// and no tutorial has been shown queues a click of the back button with the window manager.
	/// </summary>
	private void Update()
	{
		if (Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape) && WindowManager.instance.openedCount == 1 && !TutorialListener.HasShownTutorials)
		{
			Common.VoidDelegate action = delegate
			{
				buttonListener.OnClick();
			};
			WindowManager.addDelegateToBackAction(action);
		}
	}

	/// <summary>
	/// Lays the window out against the screen edges reported by Initializer. The order of steps
	/// matters because later widths and positions are read from transforms placed earlier: rightBG
	/// feeds MonsterBarBG, and frame2 feeds the bar, bevel, stats and skill background.
	/// </summary>
	public override void Resize()
	{
		base.Resize();
		left.position = new Vector3(Initializer.instance.LeftScreenPos() + 308f, left.position.y, left.position.z);
		frame2.position = new Vector3(Initializer.instance.LeftScreenPos() + 353f, frame2.position.y, frame2.position.z);
		frame.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 16f, frame.localScale.y, frame.localScale.z);
		rightBG.position = new Vector3(Initializer.instance.LeftScreenPos() + 355f, rightBG.position.y, rightBG.position.z);
		rightBG.localScale = new Vector3(Initializer.instance.RightScreenPos() - rightBG.position.x - 12f, rightBG.localScale.y, rightBG.localScale.z);
		monsterBarExp.position = new Vector3(frame2.position.x + 15f, monsterBarExp.position.y, monsterBarExp.position.z);
		// The experience background is 80 narrower than rightBG, and the slider is 8 narrower
		// again. For example, a rightBG width of 600 gives a background of 520 and a slider of
		// 512.
		MonsterBarBG.localScale = new Vector3(rightBG.localScale.x - 80f, MonsterBarBG.localScale.y, MonsterBarBG.localScale.z);
		UISlider expSlider = monsterBarExp.GetComponent<UISlider>();
		expSlider.fullSize = new Vector2(MonsterBarBG.localScale.x - 8f, expSlider.foreground.localScale.y);
		beveled.position = new Vector3(frame2.position.x - 14f, beveled.position.y, beveled.position.z);
		beveled.localScale = new Vector3(Initializer.instance.RightScreenPos() - beveled.position.x + 16f, beveled.localScale.y, beveled.localScale.z);
		stats.position = new Vector3(frame2.position.x, stats.position.y, stats.position.z);
		// On narrow screens, where the bevel width is below 580, the stats block is scaled to 0.9
		// and nudged down by 4.
		if (beveled.localScale.x < 580f)
		{
			stats.localScale = new Vector3(0.9f, 0.9f, 1f);
			stats.localPosition = new Vector3(stats.localPosition.x, stats.localPosition.y - 4f, stats.localPosition.z);
		}
		skillBG.position = new Vector3(frame2.position.x + 19f, skillBG.position.y, skillBG.position.z);
		skillBG.localScale = new Vector3(Initializer.instance.RightScreenPos() - frame2.position.x - 45f, skillBG.localScale.y, skillBG.localScale.z);
		// The skill description sits 30 right of its background and is lowered by
		// SkillInfoExistenShift. Its line width is the background width minus 60.
		skillDescr.position = new Vector3(skillBG.position.x + 30f, skillDescr.position.y - SkillInfoExistenShift, skillDescr.position.z);
		skillDescr.GetComponent<UILabel>().lineWidth = (int)(skillBG.localScale.x - 60f);
		SetStatsLayout(StatsLayout.NORMAL);
	}

	/// <summary>
	/// Places the six stat rows in two columns. Attack, Defence and HP go at x 31.75; Range, Regen
	/// and Speed go at x 297.36. Existing y and z are kept. The layout argument does not change any
	/// value written. The first read of Stats_Icons also makes sure the label dictionaries used
	/// below exist.
	/// </summary>
	private void SetStatsLayout(StatsLayout layout)
	{
		Stats_Icons["Attack"].transform.parent.localPosition = new Vector3(31.75f, Stats_Icons["Attack"].transform.parent.localPosition.y, Stats_Icons["Attack"].transform.parent.localPosition.z);
		Stats_Icons["Defence"].transform.parent.localPosition = new Vector3(31.75f, Stats_Icons["Defence"].transform.parent.localPosition.y, Stats_Icons["Defence"].transform.parent.localPosition.z);
		Stats_Icons["HP"].transform.parent.localPosition = new Vector3(31.75f, Stats_Icons["HP"].transform.parent.localPosition.y, Stats_Icons["HP"].transform.parent.localPosition.z);
		Stats_Icons["Range"].transform.parent.localPosition = new Vector3(297.36f, Stats_Icons["Range"].transform.parent.localPosition.y, Stats_Icons["Range"].transform.parent.localPosition.z);
		Stats_Icons["Regen"].transform.parent.localPosition = new Vector3(297.36f, Stats_Icons["Regen"].transform.parent.localPosition.y, Stats_Icons["Regen"].transform.parent.localPosition.z);
		Stats_Icons["Speed"].transform.parent.localPosition = new Vector3(297.36f, Stats_Icons["Speed"].transform.parent.localPosition.y, Stats_Icons["Speed"].transform.parent.localPosition.z);
		// Stat names are centered under their icons and scaled to 35. Attack sits at y -10 and the
		// others at -9.
		_Stats_Labels["Attack"].pivot = UIWidget.Pivot.Center;
		_Stats_Labels["Defence"].pivot = UIWidget.Pivot.Center;
		_Stats_Labels["HP"].pivot = UIWidget.Pivot.Center;
		_Stats_Labels["Range"].pivot = UIWidget.Pivot.Center;
		_Stats_Labels["Regen"].pivot = UIWidget.Pivot.Center;
		_Stats_Labels["Speed"].pivot = UIWidget.Pivot.Center;
		_Stats_Labels["Attack"].transform.localPosition = new Vector3(Stats_Icons["Attack"].transform.localPosition.x, -10f, _Stats_Labels["Attack"].transform.localPosition.z);
		_Stats_Labels["Defence"].transform.localPosition = new Vector3(Stats_Icons["Defence"].transform.localPosition.x, -9f, _Stats_Labels["Defence"].transform.localPosition.z);
		_Stats_Labels["HP"].transform.localPosition = new Vector3(Stats_Icons["HP"].transform.localPosition.x, -9f, _Stats_Labels["HP"].transform.localPosition.z);
		_Stats_Labels["Range"].transform.localPosition = new Vector3(Stats_Icons["Range"].transform.localPosition.x, -9f, _Stats_Labels["Range"].transform.localPosition.z);
		_Stats_Labels["Regen"].transform.localPosition = new Vector3(Stats_Icons["Regen"].transform.localPosition.x, -9f, _Stats_Labels["Regen"].transform.localPosition.z);
		_Stats_Labels["Speed"].transform.localPosition = new Vector3(Stats_Icons["Speed"].transform.localPosition.x, -9f, _Stats_Labels["Speed"].transform.localPosition.z);
		_Stats_Labels["Attack"].transform.localScale = new Vector3(35f, 35f, 1f);
		_Stats_Labels["Defence"].transform.localScale = new Vector3(35f, 35f, 1f);
		_Stats_Labels["HP"].transform.localScale = new Vector3(35f, 35f, 1f);
		_Stats_Labels["Range"].transform.localScale = new Vector3(35f, 35f, 1f);
		_Stats_Labels["Regen"].transform.localScale = new Vector3(35f, 35f, 1f);
		_Stats_Labels["Speed"].transform.localScale = new Vector3(35f, 35f, 1f);
		// Value labels go at x 43 in the left column and 34 in the right. Difference labels go at
		// 130 and 106.
		_Stat_TFs["Attack"].transform.localPosition = new Vector3(43f, _Stat_TFs["Attack"].transform.localPosition.y, _Stat_TFs["Attack"].transform.localPosition.z);
		_Stat_TFs["Defence"].transform.localPosition = new Vector3(43f, _Stat_TFs["Defence"].transform.localPosition.y, _Stat_TFs["Defence"].transform.localPosition.z);
		_Stat_TFs["HP"].transform.localPosition = new Vector3(43f, _Stat_TFs["HP"].transform.localPosition.y, _Stat_TFs["HP"].transform.localPosition.z);
		_Stat_TFs["Range"].transform.localPosition = new Vector3(34f, _Stat_TFs["Range"].transform.localPosition.y, _Stat_TFs["Range"].transform.localPosition.z);
		_Stat_TFs["Regen"].transform.localPosition = new Vector3(34f, _Stat_TFs["Regen"].transform.localPosition.y, _Stat_TFs["Regen"].transform.localPosition.z);
		_Stat_TFs["Speed"].transform.localPosition = new Vector3(34f, _Stat_TFs["Speed"].transform.localPosition.y, _Stat_TFs["Speed"].transform.localPosition.z);
		_Plus_Stats_TFs["Attack"].transform.localPosition = new Vector3(130f, _Plus_Stats_TFs["Attack"].transform.localPosition.y, _Plus_Stats_TFs["Attack"].transform.localPosition.z);
		_Plus_Stats_TFs["Defence"].transform.localPosition = new Vector3(130f, _Plus_Stats_TFs["Defence"].transform.localPosition.y, _Plus_Stats_TFs["Defence"].transform.localPosition.z);
		_Plus_Stats_TFs["HP"].transform.localPosition = new Vector3(130f, _Plus_Stats_TFs["HP"].transform.localPosition.y, _Plus_Stats_TFs["HP"].transform.localPosition.z);
		_Plus_Stats_TFs["Range"].transform.localPosition = new Vector3(106f, _Plus_Stats_TFs["Range"].transform.localPosition.y, _Plus_Stats_TFs["Range"].transform.localPosition.z);
		_Plus_Stats_TFs["Regen"].transform.localPosition = new Vector3(106f, _Plus_Stats_TFs["Regen"].transform.localPosition.y, _Plus_Stats_TFs["Regen"].transform.localPosition.z);
		_Plus_Stats_TFs["Speed"].transform.localPosition = new Vector3(106f, _Plus_Stats_TFs["Speed"].transform.localPosition.y, _Plus_Stats_TFs["Speed"].transform.localPosition.z);
	}

	/// <summary>
	/// Triggers the back button's listener through FakeClick, so whatever handler is currently
	/// bound runs.
	/// </summary>
	public void FakeOk()
	{
		backButton.GetComponent<ButtonListener>().FakeClick();
	}

	/// <summary>
	/// Starts the level-up sequence. With an empty queue the callback runs at once and is cleared.
	/// Otherwise, inside the window-change fade, the find button is hidden, the back button is
	/// rebound to tryShowNextWin and the head entry is shown.
	/// </summary>
	public void ShowAllNewLevels(Common.VoidDelegate on_all_showed)
	{
		OnAllNewLevelsShowed = on_all_showed;
		if (ShowNewLevelQueue.Count == 0)
		{
			if (OnAllNewLevelsShowed != null)
			{
				OnAllNewLevelsShowed();
			}
			OnAllNewLevelsShowed = null;
		}
		else
		{
			Common.VoidDelegate action = delegate
			{
				findButton.SetActive(false);
				ButtonEventListener.RemoveFunctionFromButton(backButton);
				ButtonEventListener.AddFunctionToButton(backButton, tryShowNextWin);
				ShowNewLevelQueue[0]();
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(action, 1f);
		}
	}

	/// <summary>
	/// Called from the back button during the sequence. It drops the screen just shown. If more
	/// remain, it cancels pending delayed procedures, such as staggered stat reveals, and shows the
	/// next one. When the queue is drained, it runs the completion callback, closes the window and
	/// rebinds the back button to plain closing.
	/// </summary>
	private void tryShowNextWin()
	{
		if (ShowNewLevelQueue.Count > 0)
		{
			ShowNewLevelQueue.RemoveAt(0);
		}
		if (ShowNewLevelQueue.Count > 0)
		{
			Initializer.StopAllDelayedProcedures();
			ShowNewLevelQueue[0]();
			return;
		}
		Common.VoidDelegate action = delegate
		{
			if (OnAllNewLevelsShowed != null)
			{
				OnAllNewLevelsShowed();
			}
			OnAllNewLevelsShowed = null;
			onCloseBtnClick();
			ButtonEventListener.RemoveFunctionFromButton(backButton);
			ButtonEventListener.AddFunctionToButton(backButton, onCloseBtnClick);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(action, 1f);
	}

	/// <summary>
	/// Queues one level-up screen. Buffs and health of both copies are reset when the entry runs,
	/// not when it is queued. ShowNewLevelInfo takes the new monster first.
	/// </summary>
	public void AddNewLevelDelegate(MonsterData old_monster, MonsterData new_monster)
	{
		Common.VoidDelegate item = delegate
		{
			new_monster.ResetBuffsAndHealth(true);
			old_monster.ResetBuffsAndHealth(true);
			ShowNewLevelInfo(new_monster, old_monster);
		};
		ShowNewLevelQueue.Add(item);
	}

	/// <summary>
	/// Replaces the singleton's queue with a new empty list, so entries queued earlier are never
	/// shown.
	/// </summary>
	public static void ResetNewLevelQueue()
	{
		instance.ShowNewLevelQueue = new List<Common.VoidDelegate>();
	}

	/// <summary>
	/// Hides this window inside the window manager's fade transition.
	/// </summary>
	private void onCloseBtnClick()
	{
		Common.VoidDelegate action = delegate
		{
			WindowManager.HideWindow(NAME, true);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(action, 1f);
	}

	/// <summary>
	/// Asks for confirmation through the sell dialog. On yes, it sells the monster, redraws the
	/// backpack with its current filters, closes the dialog and this window, and plays the sell
	/// sound. On no, only the dialog closes.
	/// </summary>
	private void onSellButtonClick(MonsterData _monster)
	{
		Common.VoidDelegate doWhenYes = delegate
		{
			UserDataStorage.SellMonsters(new List<MonsterData> { _monster });
			List<BackPackFilterController.FilterType> curFilters = BackpackUnitsController.instance.curFilters;
			WindowScriptCore<BackPackWindow>.instance.ShowByFilter(curFilters);
			WindowManager.HideWindow(WindowScriptCore<DialogWindow>.NAME);
			WindowManager.HideWindow(NAME, true);
			SoundManager.Play("int_sell");
		};
		Common.VoidDelegate doWhenNo = delegate
		{
			WindowManager.HideWindow(WindowScriptCore<DialogWindow>.NAME);
		};
		DialogWindow.ShowDialogWindow(DialogWindow.DialogType.SellMonster, doWhenNo, doWhenYes, string.Empty, string.Empty);
	}

	/// <summary>
	/// Prepares the game state around opening. It pauses the field unless swiping is already paused
	/// or the level was just won. It disables monster moving, pushes the recipe window back and
	/// temporarily hides the capture info window.
	/// </summary>
	public override void Show()
	{
		becomeEliteLabel.enabled = false;
		// The opened-tutorial trigger fires only when the window was not already visible, so
		// refilling an open window does not repeat it.
		if (!isShown)
		{
			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MONSTER_INFO_WINDOW_OPENED);
		}
		if (FieldController.inField && !FieldController.instance.swipePaused && !FieldController.JustWonLevel)
		{
			FieldController.instance.Pause(false);
		}
		// The big collider takes the screen size, and its center is offset by the back button's
		// world y. Reading backButton here also caches backCollider and buttonListener before
		// ShowInfo's callback uses them.
		bigBackColliderSize = Initializer.instance.ScreenSize();
		bigBackColliderCenter = new Vector3(0f, 0f - backButton.transform.position.y, normalBackColliderCenter.z);
		MoveMonstersController.SetMoveEnabled(false);
		if (WindowScriptCore<NewRecipeWindow>.IsInstantiatedAndShown())
		{
			WindowScriptCore<NewRecipeWindow>.instance.SetDepthed(true);
		}
		base.Show();
		ButtonEventListener.AddFunctionToButton(closeButton, onCloseBtnClick);
		WindowScriptCore<CaptureInfoWindow>.instance.TryTempHide();
		if (WindowScriptCore<ChooseHeroWindow>.IsInstantiatedAndShown())
		{
			WindowScriptCore<ChooseHeroWindow>.instance.GetComponent<Slider>().mouseDown = false;
		}
	}

	/// <summary>
	/// Undoes what Show set up. The closed trigger and the fuse notification fire only if the
	/// window was visible. onHided is invoked once and then cleared.
	/// </summary>
	public override void Hide()
	{
		if (isShown)
		{
			TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MONSTER_INFO_WINDOW_CLOSED);
			FuseWindow.OnFuseTweensFinished();
		}
		WindowScriptCore<CaptureInfoWindow>.instance.TryTempShow();
		base.Hide();
		if (WindowScriptCore<NewRecipeWindow>.IsInstantiatedAndShown())
		{
			WindowScriptCore<NewRecipeWindow>.instance.SetDepthed(false);
		}
		MoveMonstersController.SetMoveEnabled(true);
		if (onHided != null)
		{
			onHided();
		}
		onHided = null;
		if (WindowScriptCore<ChooseHeroWindow>.IsInstantiatedAndShown())
		{
			WindowScriptCore<ChooseHeroWindow>.instance.GetComponent<Slider>().SetActive();
		}
		if (WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown())
		{
			MoveMonstersController.curArmyController.SetTilesOnDraggedMonsterHighlighted(null, null, false, (Tile monster, bool modifier) => modifier);
		}
		// Sets the fuse behaviour's oneActionBlock flag on every hide, then resumes the field only
		// when clicks on field objects are allowed and swiping is not paused.
		MonsterActionBehaviour<FuseBehaviour>.instance.oneActionBlock = true;
		if (FieldController.inField && !WindowManager.ShouldDisableClicksOnFieldObjects && !FieldController.instance.swipePaused)
		{
			FieldController.instance.Unpause();
		}
	}

	/// <summary>
	/// Plays a pop-and-fade effect on a copy of the label; the original is left as it is, and
	/// callers keep it at alpha 0. Any running tweens on the label are completed first. A zero
	/// origScale means the label's current scale is used as the target.
	/// </summary>
	private static void TweenLabel(UILabel label, Vector3 origPosition, Vector3 origScale, float timeMultupl = 1f)
	{
		HOTween.Complete(label);
		HOTween.Complete(label.transform);
		// The clone is parented like the original. It shrinks from 1.8 times the target scale
		// while fading from alpha 0.5 to 1. Then, after a delay, it fades out while moving up by
		// 70, and it is destroyed when the fade completes. For example, with timeMultupl 0.5 the
		// phases take 0.15s, 0.25s and 0.2s.
		UILabel newLabel = Object.Instantiate(label.gameObject).GetComponent<UILabel>();
		newLabel.transform.parent = label.transform.parent;
		newLabel.transform.localScale = label.transform.localScale;
		Vector3 targetScale = origScale;
		if (origScale == Vector3.zero)
		{
			targetScale = newLabel.transform.localScale;
		}
		newLabel.transform.localScale = targetScale * TWEEN_LABEL_SIZE_MULT;
		TweenDelegate.TweenCallback value = delegate
		{
			TweenDelegate.TweenCallback togo = delegate
			{
				Object.Destroy(newLabel.gameObject);
			};
			HOTween.To(newLabel, TWEEN_LABEL_OUT_TIME * timeMultupl, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseOutCubic).Delay(TWEEN_LABEL_DELAY * timeMultupl)
				.OnComplete(togo));
			HOTween.To(newLabel.transform, TWEEN_LABEL_OUT_TIME * timeMultupl, new TweenParms().Prop("localPosition", origPosition + TWEEN_OUT_SHIFT).Ease(EaseType.EaseOutCubic).Delay(TWEEN_LABEL_DELAY * timeMultupl));
		};
		newLabel.alpha = TWEEN_LABEL_START_ALPHA;
		newLabel.transform.localPosition = origPosition;
		HOTween.To(newLabel, TWEEN_LABEL_IN_TIME * timeMultupl, new TweenParms().Prop("alpha", 1).OnComplete(value).Ease(EaseType.EaseInCubic));
		HOTween.To(newLabel.transform, TWEEN_LABEL_IN_TIME * timeMultupl, new TweenParms().Prop("localScale", targetScale).Ease(EaseType.EaseInCubic));
	}

	/// <summary>
	/// Static entry point for showing a monster. Comparison with old_monster, the experience bar
	/// animation, evolve mode and the orb list select the flows. All UI filling happens in
	/// onShowed, which runs after the window manager has shown the window inside a fade.
	/// </summary>
	public static void ShowInfo(MonsterData monster, MonsterData old_monster = null, bool in_backpack = false, string back_key = "#back", bool tweenExpBar = false, bool showingInEvolve = false, List<float> addedOrbs = null)
	{
		instance.curSkill = 0;
		// Skill arrows appear only in a plain view (no old monster, no bar animation, no orbs)
		// where at least two skills pass the id and set filter.
		bool canSwitchSkills = old_monster == null && !tweenExpBar && addedOrbs == null && (monster.Skills.FindAll((SkillData x) => x.skill_id != 10000 && x.skill_id != 10001 && x.skill_id != 10002 && !x.isFromSet).Count >= 2);
		instance.leftButton.SetActive(canSwitchSkills);
		instance.rightButton.SetActive(canSwitchSkills);
		// First-open tutorial triggers fire only in a plain, non-evolve view. A trigger keyed by
		// monster_id is used when one is registered; otherwise the class-keyed trigger is used.
		if (old_monster == null && !tweenExpBar && !showingInEvolve)
		{
			if (TutorialListener.HasCustomTrigger("MONSTER_INFO_FIRST_TIME_OPENED_" + monster.monster_id))
			{
				TutorialListener.GetTrigger("MONSTER_INFO_FIRST_TIME_OPENED_" + monster.monster_id);
			}
			else
			{
				string customTrigger = "MONSTER_INFO_FIRST_TIME_OPENED_" + monster.monster_class;
				TutorialListener.GetTrigger(customTrigger);
			}
		}
		// toElite is true only during an animated comparison where the old copy lacked a GOLD
		// inborn modifier and the new copy has one. FinishAnimating uses it to show the elite
		// label.
		bool toElite = false;
		if (old_monster != null && tweenExpBar)
		{
			toElite = ((!old_monster.HasInbornModifier || old_monster.inbornModificator.modifierType != ModifierType.GOLD) && monster.HasInbornModifier && monster.inbornModificator.modifierType == ModifierType.GOLD);
		}
		// The original overlay labels are kept invisible; TweenLabel shows animated clones
		// instead.
		instance.NewMonster_TF.alpha = 0f;
		instance.LevelUp_TF.alpha = 0f;
		instance.orbAddedTf.alpha = 0f;
		if (showingInEvolve)
		{
			TweenLabel(instance.NewMonster_TF, instance.NewMonsterPosition, Vector3.zero);
		}
		// The find button is offered only outside the field, for EVO-class monsters, when the
		// event sector is available and the shop window is not open.
		bool canFind = !FieldController.inField && monster.monster_class == MonsterData.Class.EVO && UserDataStorage.EventSectorAvailable() && !WindowScriptCore<ShopWindow>.IsInstantiatedAndShown();
		Common.VoidDelegate onShowed = delegate
		{
			instance.InitAll(monster, old_monster, back_key, showingInEvolve);
			instance.findButton.SetActive(canFind);
			bool isComparison = monster != null && old_monster != null;
			// Comparison views use the screen-sized back collider, and plain views restore the
			// normal size and center.
			if (isComparison)
			{
				instance.backCollider.size = instance.bigBackColliderSize;
				instance.backCollider.center = instance.bigBackColliderCenter;
			}
			else
			{
				instance.backCollider.size = instance.normalBackColliderSize;
				instance.backCollider.center = instance.normalBackColliderCenter;
			}
			// The back button closes the window only when no level-up screens are pending;
			// otherwise the queue flow owns its binding.
			if (instance.ShowNewLevelQueue.Count == 0)
			{
				ButtonEventListener.AddFunctionToButton(instance.backButton, instance.onCloseBtnClick);
			}
			if (canFind)
			{
				// Looks up the first map level containing this monster. It shows that level on the
				// map, or the no-level notice when none is found.
				Common.VoidDelegate deleg = delegate
				{
					if (monster == null)
					{
						return;
					}
					MapLevelDataObscured foundLevel = NewLevelDataHelper.FindFirstMonsterInstance(monster);
					if (foundLevel != null)
					{
						MapManager.ShowLevelOnMap(foundLevel);
					}
					else
					{
						MapManager.ShowNoLevel();
					}
				};
				ButtonEventListener.AddFunctionToButton(instance.findButton, deleg);
			}
			// Starts the level-by-level bar replay only when an old copy exists to animate from.
			if (tweenExpBar && old_monster != null)
			{
				instance.AnimateExpBarProgress(old_monster, monster, back_key, addedOrbs, toElite);
			}
		};
		Common.VoidDelegate action = delegate
		{
			WindowManager.ShowWindow(NAME, onShowed);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(action, 1f);
	}

	/// <summary>
	/// Shows one queued level-up screen without its own fade, because the queue callers already
	/// wrap it in one. It plays the level-up label and sound and uses "#great" for the back label.
	/// The stats are compared so that the old values appear with their gains beside them.
	/// </summary>
	public static void ShowNewLevelInfo(MonsterData monster, MonsterData old_monster)
	{
		instance.NewMonster_TF.alpha = 0f;
		instance.LevelUp_TF.alpha = 0f;
		TweenLabel(instance.LevelUp_TF, instance.LevelUpPosition, instance.LevelUpLocalScale);
		Common.VoidDelegate onShowed = delegate
		{
			SoundManager.Play("int_levelup");
			instance.InitAll(monster, old_monster, "#great", false, false, true);
			instance.backCollider.size = instance.bigBackColliderSize;
			instance.backCollider.center = instance.bigBackColliderCenter;
			if (instance.ShowNewLevelQueue.Count == 0)
			{
				ButtonEventListener.AddFunctionToButton(instance.backButton, instance.onCloseBtnClick);
			}
		};
		WindowManager.ShowWindow(NAME, onShowed);
	}

	/// <summary>
	/// Refills the whole window for a monster. The normal fire and pedestal layout is restored
	/// first and then changed for bosses, so switching from a boss to a normal monster does not
	/// keep the boss layout. Aura icons are recreated in a row 60 apart, with auraIndex counting
	/// the slots used.
	/// </summary>
	private void InitAll(MonsterData monster, MonsterData old_monster = null, string back_key = "#back", bool showingInEvolve = false, bool showDelayStats = false, bool compareWithOldMonster = false)
	{
		Transform leftFire = base.transform.Find("Left/small_fire_l");
		Transform rightFire = base.transform.Find("Left/small_fire_r");
		leftFire.localPosition = new Vector3(L_FIRE_NORM_X, leftFire.localPosition.y, leftFire.localPosition.z);
		rightFire.localPosition = new Vector3(R_FIRE_NORM_X, rightFire.localPosition.y, rightFire.localPosition.z);
		// The pedestal is scaled to 0.7 after MakePixelPerfect. The boss scaling further down
		// reads this reduced scale.
		Podstavka.spriteName = "stat_bg";
		Podstavka.transform.localPosition = PODSTAVKA_POSITION;
		Podstavka.MakePixelPerfect();
		Podstavka.transform.localScale *= 0.7f;
		backLabel.text = Localization.instance.Get(back_key);
		int auraIndex = 0;
		// Destroys the previous aura icons, walking backwards over the children. Unity's
		// Object.Destroy removes them at the end of the frame.
		for (int childIndex = curentAuras.transform.childCount - 1; childIndex > -1; childIndex--)
		{
			Object.Destroy(curentAuras.transform.GetChild(childIndex).gameObject);
		}
		// The PvP long-battle hint is shown only for a single-monster view in a multiplayer field
		// once PvP buffs are added. Its value is the multiplier constant plus the current buff
		// scale.
		if (FieldController.inField && FieldController.isMultiplayer && FieldController.isPVPBuffsAdded && old_monster == null)
		{
			string descr = Localization.instance.Get("#pvp_long_battle_hint").Replace("%val%", Constants.PVP_LONG_BATTLE_ATTACK_MULT + FieldController.PvPBuffsScale + string.Empty);
			string buffScalePicture = "attack_plus";
			PrefabCreator.CreateAuraIcon(curentAuras.transform, new Vector3(auraIndex * 60, 0f, 0f), "InbornModificator", descr, buffScalePicture);
			auraIndex++;
		}
		// In a single-player field, each level enchantment that fits the monster and is localized
		// gets an icon. The sign of its value picks the suffix; for example, a DEFENCE enchantment
		// with value -5 gets "guard_minus".
		if (FieldController.inField && !FieldController.isMultiplayer)
		{
			foreach (LevelEnchantment enchantment in UserDataStorage.currentLevel.enchantments)
			{
				string iconName;
				if (!LevelData.monsterFitEnch(enchantment, monster) || !enchantment.IsLocalized)
				{
					continue;
				}
				switch (enchantment.modifiedParam)
				{
				case SkillData.SkillType.HEALTH:
					iconName = "health";
					break;
				case SkillData.SkillType.ATTACK:
					iconName = "attack";
					break;
				case SkillData.SkillType.DEFENCE:
					iconName = "guard";
					break;
				case SkillData.SkillType.SPEED:
					iconName = "speed";
					break;
				case SkillData.SkillType.REGEN:
					iconName = "regen";
					break;
				default:
					iconName = "skill";
					break;
				}
				iconName += ((enchantment.val > 0f) ? "_plus" : "_minus");
				PrefabCreator.CreateAuraIcon(curentAuras.transform, new Vector3(auraIndex * 60, 0f, 0f), "Enchantement", enchantment.GetDescr(), iconName);
				auraIndex++;
			}
		}
		// Auras are read from the field instance in battle and from the backpack instance
		// otherwise. When neither exists, aura, blind, summon and hypno icons are skipped.
		FieldMonster fieldMonster = ((!FieldController.inField) ? monster.GetBackPackMonster() : monster.GetFieldMonster());
		if (fieldMonster != null)
		{
			List<AuraData> Auras = monster.UniqAurasData();
			for (int i = 0; i < Auras.Count; i++)
			{
				string auraIconName;
				switch (SkillData.GetSkillType(Auras[i].AuraSkill.parameter))
				{
				case SkillData.SkillType.HEALTH:
					auraIconName = "health";
					break;
				case SkillData.SkillType.ATTACK:
					auraIconName = "attack";
					break;
				case SkillData.SkillType.DEFENCE:
					auraIconName = "guard";
					break;
				case SkillData.SkillType.SPEED:
					auraIconName = "speed";
					break;
				case SkillData.SkillType.REGEN:
					auraIconName = "regen";
					break;
				default:
					auraIconName = "skill";
					break;
				}
				// An aura counts as friendly when the caster and the viewed monster are both army
				// monsters or both enemy monsters. That picks the _plus or _minus icon and the
				// wording of the third-person description.
				bool isFriendly = (Auras[i].auraCaster is ArmyMonster && fieldMonster is ArmyMonster) || (Auras[i].auraCaster is EnemyMonster && fieldMonster is EnemyMonster);
				auraIconName += (isFriendly ? "_plus" : "_minus");
				// The tooltip is the caster's name followed by the description of the caster's
				// skill whose id matches the aura skill.
				PrefabCreator.CreateAuraIcon(curentAuras.transform, new Vector3(auraIndex * 60, 0f, 0f), "Aura_" + i, Auras[i].auraCaster.Data.GetName() + ": " + Auras[i].auraCaster.Data.Skills.Find((SkillData x) => x.skill_id == Auras[i].AuraSkill.skill_id).GetThirdPersonDescription(Auras[i].auraCaster.Data, isFriendly), auraIconName);
				auraIndex++;
			}
		}
		MonsterRarContainer.SetMonsterData(monster);
		// The plus badge appears only when an inborn bonus exists. Percent values come from
		// modifier × 100; for example, 0.15 becomes "15".
		MonsterPlusIndicator.SetActive(monster.inbornModificator != null && monster.inbornModificator.HasInbornBonus());
		if (MonsterPlusIndicator.activeSelf)
		{
			UISprite plusSprite = MonsterPlusIndicator.GetComponent<UISprite>();
			plusSprite.spriteName = InbornModifierObscured.GetSpriteByType(monster.inbornModificator.modifierType);
			plusSprite.color = InbornModifierObscured.GetColorByType(monster.inbornModificator.modifierType);
			string modifierName = monster.inbornModificator.modifierType.ToString().ToLower();
			MonsterPlusIndicator.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#hint_monster_plus_" + modifierName).Replace("%val%", System.Convert.ToInt32(monster.inbornModificator.modifier * 100f).ToString())
				.Replace("%maxVal%", System.Convert.ToInt32(monster.maxInbornModifier * 100f).ToString());
		}
		string raceDescr = Localization.instance.Get("#type_" + monster.race.ToString().ToLower() + "_descr");
		string classDescr = Localization.instance.Get("#class_" + monster.monster_class.ToString().ToLower() + "_descr");
		// By default the type tooltip is the race description. It becomes "race name: description
		// of the skill with id 10000, 10001 or 10002" only when the monster has more than one
		// skill, is not a single-player enemy, and has such a skill.
		string descrText = ((monster.Skills.Count <= 1 || (monster.Owner == MonsterData.OwnerType.ENEMY && !FieldController.isMultiplayer) || monster.Skills.Find((SkillData x) => x.skill_id == 10000 || x.skill_id == 10001 || x.skill_id == 10002) == null) ? raceDescr : (Localization.instance.Get("#type_" + monster.race.ToString().ToLower()) + ": " + monster.Skills.Find((SkillData x) => x.skill_id == 10000 || x.skill_id == 10001 || x.skill_id == 10002).GetDescription(monster)));
		string bonusPercent = ((monster.inbornModificator != null && monster.inbornModificator.HasInbornBonus()) ? System.Convert.ToInt32(monster.inbornModificator.modifier * 100f).ToString() : string.Empty);
		string bonusDescr = ((monster.inbornModificator != null && monster.inbornModificator.HasInbornBonus()) ? monster.inbornModificator.GetInbornTypeDescr().Replace("%val%", bonusPercent) : string.Empty);
		string genderDescr = monster.GetGenderString() == string.Empty ? string.Empty : ", " + monster.GetGenderString();
		// Class line reads race, gender (omitted when empty), class and the inborn bonus text.
		// Orb-class monsters show only class and gender.
		_MonsterClassTF.text = monster.GetRaceString() + genderDescr + ", " + monster.GetClassString() + bonusDescr;
		if (monster.monster_class == MonsterData.Class.Orb)
		{
			_MonsterClassTF.text = monster.GetClassString() + genderDescr;
		}
		_MonsterEvoClassTF.text = monster.GetClassString();
		// EVO-class monsters and walls show the evolution class label in place of the class line,
		// and their experience bar and level text are hidden.
		_MonsterClassTF.gameObject.SetActive(monster.monster_class != MonsterData.Class.EVO && !monster.IsWall);
		_MonsterEvoClassTF.gameObject.SetActive(monster.monster_class == MonsterData.Class.EVO || monster.IsWall);
		MonsterExp_Bar.gameObject.SetActive(monster.monster_class != MonsterData.Class.EVO && !monster.IsWall);
		MonsterExp_TF.gameObject.SetActive(monster.monster_class != MonsterData.Class.EVO && !monster.IsWall);
		_MonsterEvoClassTF.GetComponent<DescriptionShower>().tipString = classDescr;
		EvoMaterialTF.gameObject.SetActive(monster.monster_class == MonsterData.Class.EVO);
		MonsterRarContainer.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#hint_rarity_" + (int)monster.grade);
		// Describes what an EVO monster can evolve into, using the first variant's rarity and the
		// first variant of a different rarity. For example, variant rarities 3, 3 and 4 select the
		// two-monster text with %rar1% 3 and %rar2% 4.
		if (monster.monster_class == MonsterData.Class.EVO)
		{
			MonsterData.Rarity firstRarity = MonsterDataHelper.EvolveVariants[monster.monster_id][0].rarity;
			MonsterData secondVariant = MonsterDataHelper.EvolveVariants[monster.monster_id].Find((MonsterData obj) => obj.rarity != firstRarity);
			string evolveText = ((secondVariant == null) ? Localization.instance.Get("#evolve_destination_1_monster") : Localization.instance.Get("#evolve_destination_2_monsters"));
			evolveText = evolveText.Replace("%rar1%", (int)firstRarity + string.Empty);
			if (secondVariant != null)
			{
				evolveText = evolveText.Replace("%rar2%", (int)secondVariant.rarity + string.Empty);
			}
			EvoMaterialTF.text = evolveText;
		}
		// The race type icon uses the same owner and skill-id test as the tooltip above, but
		// without the skill-count check, so a monster with one such skill gets the icon with the
		// plain race description.
		if ((monster.Owner != MonsterData.OwnerType.ENEMY || FieldController.isMultiplayer) && monster.Skills.Find((SkillData x) => x.skill_id == 10000 || x.skill_id == 10001 || x.skill_id == 10002) != null)
		{
			string res = MonsterData.GetRaceSpriteByType(monster.race);
			PrefabCreator.CreateAuraIcon(curentAuras.transform, new Vector3(auraIndex * 60, 0f, 0f), "Type", descrText, res);
			auraIndex++;
		}
		// The active-skill tooltip names the monster's first skill and shows activateTurns both in
		// the text and on the icon.
		string skillName = monster.Skills[0].GetName();
		if (monster.hasActiveSkill && monster.getActiveSkill().activateTurns > 0)
		{
			string description = Localization.instance.Get("#hint_aura_active").Replace("%dur%", monster.getActiveSkill().activateTurns + string.Empty).Replace("%skill_name%", skillName);
			PrefabCreator.CreateAuraIcon(curentAuras.transform, new Vector3(auraIndex * 60, 0f, 0f), "ActiveSkill", description, "skill_plus", monster.getActiveSkill().activateTurns + string.Empty);
			auraIndex++;
		}
		if (monster.stun_time > 0)
		{
			string description2 = Localization.instance.Get("#stun_descr").Replace("%val%", monster.stun_time.ToString());
			PrefabCreator.CreateAuraIcon(curentAuras.transform, new Vector3(auraIndex * 60, 0f, 0f), "Stun", description2, "all");
			auraIndex++;
		}
		if (fieldMonster != null)
		{
			if (fieldMonster.blind_turns > 0)
			{
				string description3 = Localization.instance.Get("#blind_descr").Replace("%val%", fieldMonster.blind_turns.ToString());
				PrefabCreator.CreateAuraIcon(curentAuras.transform, new Vector3(auraIndex * 60, 0f, 0f), "Blind", description3, "all");
				auraIndex++;
			}
			if (fieldMonster.turns_before_unsummon > 0)
			{
				string description4 = Localization.instance.Get("#summon_descr").Replace("%val%", fieldMonster.turns_before_unsummon.ToString());
				PrefabCreator.CreateAuraIcon(curentAuras.transform, new Vector3(auraIndex * 60, 0f, 0f), "Summon", description4, "all");
				auraIndex++;
			}
			if (fieldMonster.turns_before_hypno_end > 0)
			{
				string description5 = Localization.instance.Get("#hypno_descr").Replace("%val%", fieldMonster.turns_before_hypno_end.ToString());
				PrefabCreator.CreateAuraIcon(curentAuras.transform, new Vector3(auraIndex * 60, 0f, 0f), "Hypno", description5, "all");
				auraIndex++;
			}
		}
		// The attack icon is a bow for RANGE, magic for BUFF and a sword for every other class.
		Stats_Icons["Attack"].spriteName = ((monster.monster_class == MonsterData.Class.RANGE) ? "arch" : ((monster.monster_class != MonsterData.Class.BUFF) ? "sword" : "magic"));
		_Stats_Labels["Attack"].color = NORMAL_STAT_COLOR;
		_Stats_Labels["Defence"].color = NORMAL_STAT_COLOR;
		_Stats_Labels["HP"].color = NORMAL_STAT_COLOR;
		// Highlights the class's main stat in green after resetting the first three stat names.
		// Attack is highlighted for ATTACK and RANGE, and for BUFF monsters with attack above 0;
		// Defence for DEFENCE; HP for HP.
		if (monster.monster_class == MonsterData.Class.ATTACK || monster.monster_class == MonsterData.Class.RANGE || (monster.monster_class == MonsterData.Class.BUFF && (int)monster.attack > 0))
		{
			_Stats_Labels["Attack"].color = MAIN_STAT_COLOR;
		}
		else if (monster.monster_class == MonsterData.Class.DEFENCE)
		{
			_Stats_Labels["Defence"].color = MAIN_STAT_COLOR;
		}
		else if (monster.monster_class == MonsterData.Class.HP)
		{
			_Stats_Labels["HP"].color = MAIN_STAT_COLOR;
		}
		// UpdateSkill reads Monster_Obj.Data, so this assignment must come before it.
		Monster_Obj.Data = monster;
		// The event multiplier badge appears only when paramMultiplier is not exactly 1.
		paramMultiplierContainer.SetActive(Monster_Obj.Data.paramMultiplier != 1f);
		paramMultiplierContainer.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#param_multiplier_descr_tip").Replace("%val%", Monster_Obj.Data.paramMultiplier + string.Empty);
		paramMultiplierValue.text = Localization.instance.Get("#monster_event_stats_title").Replace("%val%", Monster_Obj.Data.paramMultiplier + string.Empty);
		// Enemies are shown turned 180° about the y axis, except while the player info window is
		// open.
		if (monster.Owner == MonsterData.OwnerType.ENEMY && !WindowScriptCore<PlayerInfoWindow>.IsInstantiatedAndShown())
		{
			Monster_Obj.Image.transform.localRotation = new Quaternion(0f, 1f, 0f, 0f);
		}
		else
		{
			Monster_Obj.Image.transform.localRotation = new Quaternion(0f, 0f, 0f, 0f);
		}
		// Fits a boss image to the pedestal. The scale is the pedestal width divided by the
		// combined x scales, then capped so the image stays within 300 high and 220 wide. For
		// example, a pedestal of 140 and an image of 200×500 give 0.7, then the height cap gives
		// 300/500 = 0.6.
		if (monster.monster_class == MonsterData.Class.BOSS)
		{
			float bossScale = Podstavka.transform.localScale.x / (Monster_Obj.Image.transform.localScale.x * Monster_Obj.transform.localScale.x * Monster_Obj.transform.parent.localScale.x);
			if (Monster_Obj.Image.transform.localScale.y * bossScale > 300f)
			{
				bossScale = 300f / Monster_Obj.Image.transform.localScale.y;
			}
			if (Monster_Obj.Image.transform.localScale.x * bossScale > 220f)
			{
				bossScale = 220f / Monster_Obj.Image.transform.localScale.x;
			}
			Monster_Obj.applyMonsterScale(bossScale);
			leftFire.localPosition = new Vector3(L_FIRE_BOSS_X, leftFire.localPosition.y, leftFire.localPosition.z);
			rightFire.localPosition = new Vector3(R_FIRE_BOSS_X, rightFire.localPosition.y, rightFire.localPosition.z);
			Podstavka.spriteName = "stat_bg_2";
			Podstavka.transform.localPosition = PODSTAVKA_BOSS_POSITION;
			Podstavka.MakePixelPerfect();
			Podstavka.transform.localScale *= 0.85f;
		}
		Color white = Color.white;
		// Stars from rarity upward are drawn at half brightness. The first rarity - max_rarity
		// stars use the uber sprite, and stars past max_rarity are hidden. For example, with 6
		// stars, rarity 5 and max 4, star 1 is uber, and stars 1 to 4 are lit and visible.
		Color dimmedColor = new Color(white.r * 0.5f, white.g * 0.5f, white.b * 0.5f, 1f);
		int uberStars = Mathf.Max(0, (int)monster.rarity - (int)monster.max_rarity);
		for (int j = 0; j < EvolutionStars.Count; j++)
		{
			EvolutionStars[j].color = (((int)monster.rarity - 1 < j) ? dimmedColor : white);
			EvolutionStars[j].spriteName = ((uberStars <= j) ? "exp" : "star_uber");
			EvolutionStars[j].enabled = (((int)monster.max_rarity - 1 >= j) ? true : false);
		}
		// Centers the visible stars by shifting half the star spacing per hidden star. For
		// example, a spacing of 20 with 6 stars and max 4 shifts by 20. This needs at least two
		// stars.
		float starShift = (EvolutionStars[1].transform.position.x - EvolutionStars[0].transform.position.x) / 2f * (float)(EvolutionStars.Count - (int)monster.max_rarity);
		Vector3 position = EvolutionSteps.transform.position;
		// Only the change from the previous shift is applied. For example, going from a shift of
		// 20 to 30 moves the row by 10.
		position.x += starShift - _starDelta;
		EvolutionSteps.transform.position = position;
		_starDelta = starShift;
		MonsterRarContainer.GetComponent<DescriptionShower>().showCenter = new Vector3(0f, 180f, -10f);
		// Bar fill is experience earned into the current level divided by that level's span. For
		// example, with previous 100, next 250 and exp 175, it is 75/150 = 0.5. At max level both
		// values are expForCurLevel, so the bar shows full; 0/0 also shows full.
		bool isMaxLevel = monster.level == monster.max_level;
		int curExp = (isMaxLevel ? monster.expForCurLevel : (monster.Exp - monster.expForPrevLevel));
		int levelExp = (isMaxLevel ? monster.expForCurLevel : (monster.expForNextLevel - monster.expForPrevLevel));
		float sliderValue;
		if (curExp == 0 && levelExp == 0)
		{
			sliderValue = 1f;
		}
		else
		{
			sliderValue = (float)curExp / (float)levelExp;
		}
		MonsterExp_Bar.sliderValue = sliderValue;
		UpdateSkill();
		MonsterName_TF.text = monster.GetName();
		MonsterName_TF.color = monster.GetTextColorByRarity();
		// Stats are filled last; the evolution class label is then aligned to the name's x.
		InitMonsterStats(monster, old_monster, showingInEvolve, showDelayStats, compareWithOldMonster);
		float nameX = MonsterName_TF.transform.position.x;
		_MonsterEvoClassTF.transform.position = new Vector3(nameX, _MonsterEvoClassTF.transform.position.y, _MonsterEvoClassTF.transform.position.z);
	}

	/// <summary>
	/// Works out the number shown next to each stat and passes it to SetStats. With an old monster,
	/// it is the growth from old to new including inborn modifier changes. Otherwise it is the
	/// total of every bonus on top of the base stats.
	/// </summary>
	private void InitMonsterStats(MonsterData monster, MonsterData old_monster, bool showingInEvolve = false, bool showDelayStats = false, bool compareWithOldMonster = false)
	{
		string levelText;
		// The level template gets the max level filled in. At max level, "/%maxlev%" is replaced
		// with the localized max note. %lev% is filled further down for both branches.
		if (old_monster == null)
		{
			levelText = ((monster.level != monster.max_level) ? Localization.instance.Get("#monster_level").Replace("%maxlev%", string.Empty + monster.max_level) : Localization.instance.Get("#monster_level").Replace("/%maxlev%", " (" + Localization.instance.Get("#max") + ")"));
		}
		else
		{
			// In comparison the template shows "(+N)" only when the level rose; otherwise that
			// part is removed.
			int levelDiff = monster.level - old_monster.level;
			string diffText = ((levelDiff > 0) ? ("(+" + levelDiff + ")") : string.Empty);
			levelText = Localization.instance.Get("#monster_upgrade_level").Replace("(+%upgradelev%)", diffText);
			levelText = levelText.Replace("%maxlev%", string.Empty + monster.max_level);
		}
		// The bar tooltip uses the max key only in a plain view at max level. %restexp% is
		// expForNextLevel minus the current exp.
		string key = ((monster.level == monster.max_level && old_monster == null) ? "#monster_exp_indicator_max" : "#monster_exp_indicator");
		MonsterExp_Bar.transform.Find("Background").GetComponent<DescriptionShower>().tipString = Localization.instance.Get(key).Replace("%exp%", monster.Exp.ToString()).Replace("%maxexp%", monster.expForNextLevel.ToString())
			.Replace("%restexp%", monster.expForNextLevel - monster.Exp + string.Empty);
		levelText = levelText.Replace("%lev%", monster.level + string.Empty);
		MonsterExp_TF.text = levelText;
		int hp_buff;
		int atk_diff;
		int def_buff;
		int speed;
		int regen;
		int range;
		if (old_monster != null)
		{
			hp_buff = (int)monster.max_health - (int)old_monster.max_health;
			atk_diff = (int)monster.attack - (int)old_monster.attack;
			def_buff = (int)monster.defence - (int)old_monster.defence;
			range = (int)monster.range - (int)old_monster.range;
			speed = (int)monster.speed - (int)old_monster.speed;
			regen = (int)monster.regen - (int)old_monster.regen;
			// In evolve mode the new copy's whole inborn modifiers are added on top of the raw
			// difference. Otherwise the new copy's modifiers are added and the old copy's are
			// subtracted. For example, attack 100 with inborn 10 growing to 120 with inborn 15
			// gives 20 + 15 - 10 = 25.
			if (showingInEvolve && monster.inbornModificator != null)
			{
				hp_buff += (int)monster.inbornModificator.hp_modifier;
				atk_diff += (int)monster.inbornModificator.attack_modifier;
				def_buff += (int)monster.inbornModificator.defence_modifier;
				speed += (int)monster.inbornModificator.speed_modifier;
				regen += (int)monster.inbornModificator.regen_modifier;
			}
			else
			{
				if (monster.HasInbornModifier)
				{
					hp_buff += (int)monster.inbornModificator.hp_modifier;
					atk_diff += (int)monster.inbornModificator.attack_modifier;
					def_buff += (int)monster.inbornModificator.defence_modifier;
					speed += (int)monster.inbornModificator.speed_modifier;
					regen += (int)monster.inbornModificator.regen_modifier;
				}
				if (old_monster.HasInbornModifier)
				{
					hp_buff -= (int)old_monster.inbornModificator.hp_modifier;
					atk_diff -= (int)old_monster.inbornModificator.attack_modifier;
					def_buff -= (int)old_monster.inbornModificator.defence_modifier;
					speed -= (int)old_monster.inbornModificator.speed_modifier;
					regen -= (int)old_monster.inbornModificator.regen_modifier;
				}
			}
		}
		else
		{
			// Plain view: each value collects temporary buffs, level enchantments, permanent
			// boosters and bonuses, inborn modifiers and active skill bonuses with the SELF
			// modifier.
			List<SkillData.ModifierType> modifiers = new List<SkillData.ModifierType>();
			modifiers.Add(SkillData.ModifierType.SELF);
			int enchAttack = 0;
			int enchDefence = 0;
			int enchHealth = 0;
			int enchSpeed = 0;
			int enchRegen = 0;
			if (FieldController.inField && !FieldController.isMultiplayer)
			{
				enchAttack = UserDataStorage.currentLevel.getEnchantmentEffect(SkillData.SkillType.ATTACK, monster, true);
				enchDefence = UserDataStorage.currentLevel.getEnchantmentEffect(SkillData.SkillType.DEFENCE, monster, true);
				enchHealth = UserDataStorage.currentLevel.getEnchantmentEffect(SkillData.SkillType.MAX_HEALTH, monster, true);
				enchSpeed = UserDataStorage.currentLevel.getEnchantmentEffect(SkillData.SkillType.SPEED, monster, true);
				enchRegen = UserDataStorage.currentLevel.getEnchantmentEffect(SkillData.SkillType.REGEN, monster, true);
			}
			else if (FieldController.inField && FieldController.isPVPBuffsAdded)
			{
				// In a multiplayer field with PvP buffs, only attack gets the extra amount: attack
				// × (long-battle multiplier + buff scale).
				enchAttack = (int)((int)monster.attack * (Constants.PVP_LONG_BATTLE_ATTACK_MULT + FieldController.PvPBuffsScale));
			}
			hp_buff = monster.max_health_buff + enchHealth + (int)monster.permanentHealthBooster + (int)monster.permanentHealthBonus;
			atk_diff = monster.attack_buff + enchAttack + (int)monster.permanentAttackBooster + (int)monster.permanentAttackBonus;
			def_buff = monster.defence_buff + enchDefence + (int)monster.permanentDefenceBooster + (int)monster.permanentDefenceBonus;
			regen = monster.regen_buff + enchRegen + (int)monster.permanentRegenBooster + (int)monster.permanentRegenBonus;
			speed = monster.speed_buff + enchSpeed + (int)monster.permanentSpeedBooster + (int)monster.permanentSpeedBonus;
			range = monster.range_buff;
			if (monster.HasInbornModifier)
			{
				atk_diff += (int)monster.inbornModificator.attack_modifier;
				def_buff += (int)monster.inbornModificator.defence_modifier;
				hp_buff += (int)monster.inbornModificator.hp_modifier;
				regen += (int)monster.inbornModificator.regen_modifier;
				speed += (int)monster.inbornModificator.speed_modifier;
			}
			// Active bonuses are computed on base plus the bonuses gathered so far and added after
			// the enemy scaling below. Health is the exception: it passes max_health alone.
			int activeAttack = (int)monster.GetActiveBonus((int)monster.attack + atk_diff, SkillData.SkillType.ATTACK, SkillData.TriggerType.NO, modifiers, monster.Immunities(), false, false);
			int activeDefence = (int)monster.GetActiveBonus((int)monster.defence + def_buff, SkillData.SkillType.DEFENCE, SkillData.TriggerType.NO, modifiers, monster.Immunities(), false, false);
			int activeRegen = (int)monster.GetActiveBonus((int)monster.regen + regen, SkillData.SkillType.REGEN, SkillData.TriggerType.NO, modifiers, monster.Immunities(), false, false);
			int activeSpeed = (int)monster.GetActiveBonus((int)monster.speed + speed, SkillData.SkillType.SPEED, SkillData.TriggerType.NO, modifiers, monster.Immunities(), false, false);
			int activeHealth = (int)monster.GetActiveBonus((int)monster.max_health, SkillData.SkillType.MAX_HEALTH, SkillData.TriggerType.NO, modifiers, monster.Immunities(), false, false);
			float opponentStrength = JalviRo.opponentStrength;
			// Enemies in a multiplayer field gain round(√opponentStrength ×
			// PVP_STRENGTH_MULTIPLIER × (base + inborn)) on attack, defence and regen. For
			// example, strength 4, multiplier 0.1 and attack 100 add 20.
			if (monster.Owner == MonsterData.OwnerType.ENEMY)
			{
				atk_diff += (FieldController.inField && FieldController.isMultiplayer) ? Mathf.RoundToInt(Mathf.Sqrt(opponentStrength) * Constants.PVP_STRENGTH_MULTIPLIER * ((int)monster.attack + (float)(monster.HasInbornModifier ? monster.inbornModificator.attack_modifier : (ObscuredFloat)0f))) : 0;
				def_buff += (FieldController.inField && FieldController.isMultiplayer) ? Mathf.RoundToInt(Mathf.Sqrt(opponentStrength) * Constants.PVP_STRENGTH_MULTIPLIER * ((int)monster.defence + (float)(monster.HasInbornModifier ? monster.inbornModificator.defence_modifier : (ObscuredFloat)0f))) : 0;
				regen += (FieldController.inField && FieldController.isMultiplayer) ? Mathf.RoundToInt(Mathf.Sqrt(opponentStrength) * Constants.PVP_STRENGTH_MULTIPLIER * ((int)monster.regen + (float)(monster.HasInbornModifier ? monster.inbornModificator.regen_modifier : (ObscuredFloat)0f))) : 0;
			}
			atk_diff += activeAttack;
			def_buff += activeDefence;
			regen += activeRegen;
			speed += activeSpeed;
			hp_buff += activeHealth;
		}
		// An active skill with activateTurns above 0 adds (base + inborn) ×
		// ACTIVE_SKILL_STAT_BOOST, truncated, to four stats in both modes.
		if (monster.hasActiveSkill && monster.getActiveSkill().activateTurns > 0)
		{
			atk_diff += (int)(((int)monster.attack + (float)((monster.inbornModificator != null) ? monster.inbornModificator.attack_modifier : (ObscuredFloat)0f)) * Constants.ACTIVE_SKILL_STAT_BOOST);
			def_buff += (int)(((int)monster.defence + (float)((monster.inbornModificator != null) ? monster.inbornModificator.defence_modifier : (ObscuredFloat)0f)) * Constants.ACTIVE_SKILL_STAT_BOOST);
			regen += (int)(((int)monster.regen + (float)((monster.inbornModificator != null) ? monster.inbornModificator.regen_modifier : (ObscuredFloat)0f)) * Constants.ACTIVE_SKILL_STAT_BOOST);
			speed += (int)(((int)monster.speed + (float)((monster.inbornModificator != null) ? monster.inbornModificator.speed_modifier : (ObscuredFloat)0f)) * Constants.ACTIVE_SKILL_STAT_BOOST);
		}
		// With compareWithOldMonster the value labels keep the old monster's numbers, so the green
		// differences show what the new level adds.
		MonsterData statsMonster = (compareWithOldMonster ? old_monster : monster);
		// In comparison, negative differences are clamped to 0, so a drop shows no number rather
		// than a red one.
		if (old_monster != null)
		{
			hp_buff = Mathf.Max(0, hp_buff);
			atk_diff = Mathf.Max(0, atk_diff);
			def_buff = Mathf.Max(0, def_buff);
			regen = Mathf.Max(0, regen);
			speed = Mathf.Max(0, speed);
			range = Mathf.Max(0, range);
		}
		SetStats(statsMonster, hp_buff, atk_diff, def_buff, regen, speed, range, old_monster != null, showingInEvolve, showDelayStats);
	}

	/// <summary>
	/// Writes value labels, tooltips and difference labels. In comparison (added) the shown values
	/// include the monster's inborn modifiers. In a plain view the raw stats are shown and the
	/// inborn bonus appears only inside the difference.
	/// </summary>
	private void SetStats(MonsterData monster, int hp_buff, int atk_diff, int def_buff, int reg_buff, int sp_buff, int range_buff, bool added, bool showingInEvolve, bool showInDelay = false)
	{
		int inbornHp = ((monster.inbornModificator != null) ? ((int)monster.inbornModificator.hp_modifier) : 0);
		int inbornAttack = ((monster.inbornModificator != null) ? ((int)monster.inbornModificator.attack_modifier) : 0);
		int inbornDefence = ((monster.inbornModificator != null) ? ((int)monster.inbornModificator.defence_modifier) : 0);
		int inbornRegen = ((monster.inbornModificator != null) ? ((int)monster.inbornModificator.regen_modifier) : 0);
		int inbornSpeed = ((monster.inbornModificator != null) ? ((int)monster.inbornModificator.speed_modifier) : 0);
		// Healers use the healing name and description keys. The UILocalize key is also changed,
		// so relocalizing the label keeps the healing name.
		string descrKey = (monster.IsHealer() ? "#descr_hl" : "#descr_atk");
		string statKey = (monster.IsHealer() ? "#healing_stat" : "#attack_stat");
		_Stats_Labels["Attack"].text = Localization.instance.Get(statKey);
		_Stats_Labels["Attack"].GetComponent<UILocalize>().key = statKey;
		List<SkillData.ModifierType> modifiers = new List<SkillData.ModifierType>();
		modifiers.Add(SkillData.ModifierType.SELF);
		int hpModifier = ((monster.inbornModificator == null) ? 0 : ((int)monster.inbornModificator.hp_modifier));
		int hpEnchantment = ((FieldController.inField && !FieldController.isMultiplayer) ? UserDataStorage.currentLevel.getEnchantmentEffect(SkillData.SkillType.MAX_HEALTH, monster) : 0);
		// Effective max health sums the base value, buffs, inborn modifier, single-player
		// enchantment, the PvP rating bonus and the permanent booster and bonus. health_proc
		// compares current health with that total.
		int ratingBonus = (int)(UserDataStorage.GetPvP_RatingModifier(monster.Owner) * (float)(int)monster.max_health);
		float maxHealth = (int)monster.max_health + monster.max_health_buff + hpModifier + hpEnchantment + ratingBonus + (int)monster.permanentHealthBooster + (int)monster.permanentHealthBonus;
		float maxLevelHealth = (float)(int)monster.max_level_health + (float)monster.max_health_buff + (float)hpModifier + (float)hpEnchantment + (float)ratingBonus + (float)(int)monster.permanentHealthBooster + (float)(int)monster.permanentHealthBonus;
		float health_proc = (float)(int)monster.health / maxHealth;
		Stat_TFs["HP"].transform.parent.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#descr_hp").Replace("%stat%", (maxHealth + (float)(added ? inbornHp : 0))+string.Empty).Replace("%max_stat%", (maxLevelHealth + (float)(added ? inbornHp : 0)+string.Empty));
		Stat_TFs["Attack"].transform.parent.GetComponent<DescriptionShower>().tipString = Localization.instance.Get(descrKey).Replace("%stat%", ((int)monster.attack + (((monster.inbornModificator != null) ? ((int)monster.inbornModificator.attack_modifier) : 0))).ToString()).Replace("%max_stat%", (monster.max_level_attack + (((monster.inbornModificator != null) ? ((int)monster.inbornModificator.attack_modifier) : 0)))+string.Empty);
		Stat_TFs["Defence"].transform.parent.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#descr_def").Replace("%stat%", ((int)monster.defence + (((monster.inbornModificator != null) ? ((int)monster.inbornModificator.defence_modifier) : 0))).ToString()).Replace("%max_stat%", (monster.max_level_defence + (((monster.inbornModificator != null) ? ((int)monster.inbornModificator.defence_modifier) : 0)))+string.Empty);
		Stat_TFs["Regen"].transform.parent.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#descr_reg").Replace("%stat%", ((int)monster.regen + (((monster.inbornModificator != null) ? ((int)monster.inbornModificator.regen_modifier) : 0))).ToString()).Replace("%max_stat%", (monster.max_level_regen + (((monster.inbornModificator != null) ? ((int)monster.inbornModificator.regen_modifier) : 0)))+string.Empty);
		Stat_TFs["Speed"].transform.parent.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#descr_spd").Replace("%stat%", ((int)monster.speed + (((monster.inbornModificator != null) ? ((int)monster.inbornModificator.speed_modifier) : 0))).ToString()).Replace("%max_stat%", (monster.max_level_speed + (((monster.inbornModificator != null) ? ((int)monster.inbornModificator.speed_modifier) : 0)))+string.Empty);
		Stat_TFs["Range"].transform.parent.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#descr_rng").Replace("%stat%", monster.range+string.Empty);
		string healthText = string.Empty;
		// A damaged monster in the field shows "current/max", and its HP difference stays blank.
		// For example, health 80 against a total of 100 gives 0.8 and shows "80/100".
		healthText = ((!(health_proc < 1f) || !FieldController.inField) ? MyUtil.GetShortNumberString((int)monster.max_health + (added ? inbornHp : 0)) : MyUtil.GetShortNumberString((int)monster.health));
		string maxHealthText = MyUtil.GetShortNumberString((int)maxHealth);
		string attackText = MyUtil.GetShortNumberString((int)monster.attack + (added ? inbornAttack : 0));
		string defenceText = MyUtil.GetShortNumberString((int)monster.defence + (added ? inbornDefence : 0));
		string regenText = MyUtil.GetShortNumberString((int)monster.regen + (added ? inbornRegen : 0));
		string speedText = MyUtil.GetShortNumberString((int)monster.speed + (added ? inbornSpeed : 0));
		Stat_TFs["HP"].text = ((health_proc < 1f && FieldController.inField) ? (healthText + "/" + maxHealthText) : healthText);
		// A base stat of 0 is shown as "-" instead of a number.
		Stat_TFs["Attack"].text = (((int)monster.attack != 0) ? attackText : "-");
		Stat_TFs["Defence"].text = (((int)monster.defence != 0) ? defenceText : "-");
		Stat_TFs["Range"].text = (((int)monster.range != 0) ? (string.Empty + monster.range) : "-");
		Stat_TFs["Regen"].text = (((int)monster.regen != 0) ? regenText : "-");
		Stat_TFs["Speed"].text = (((int)monster.speed != 0) ? speedText : "-");
		// Each difference shower abbreviates by magnitude. Above 10,000,000 it shows whole
		// millions with "M"; above 10,000 it shows whole thousands with "k". Positive values get
		// "+", zero shows nothing, and the color is green unless negative. For example, 25,400
		// becomes "+25k" and -12,000 becomes "-12k" in red.
		Common.VoidDelegate showHpDiff = delegate
		{
			string diffText = ((Mathf.Abs(hp_buff) > 10000000) ? (hp_buff / 1000000 + "M") : ((Mathf.Abs(hp_buff) > 10000) ? (hp_buff / 1000 + "k") : (hp_buff+string.Empty)));
			if (hp_buff > 0)
			{
				diffText = "+" + diffText;
			}
			if (health_proc < 1f && FieldController.inField)
			{
				_Plus_Stats_TFs["HP"].text = string.Empty;
			}
			else if (hp_buff != 0)
			{
				_Plus_Stats_TFs["HP"].text = diffText;
			}
			else
			{
				_Plus_Stats_TFs["HP"].text = string.Empty;
			}
			_Plus_Stats_TFs["HP"].color = ((hp_buff >= 0) ? GREEN_COLOR : RED_COLOR);
		};
		Common.VoidDelegate showAttackDiff = delegate
		{
			string diffText = ((Mathf.Abs(atk_diff) > 10000000) ? (atk_diff / 1000000 + "M") : ((Mathf.Abs(atk_diff) > 10000) ? (atk_diff / 1000 + "k") : (atk_diff+string.Empty)));
			if (atk_diff > 0)
			{
				diffText = "+" + diffText;
			}
			if (atk_diff != 0)
			{
				_Plus_Stats_TFs["Attack"].text = diffText;
			}
			else
			{
				_Plus_Stats_TFs["Attack"].text = string.Empty;
			}
			_Plus_Stats_TFs["Attack"].color = ((atk_diff >= 0) ? GREEN_COLOR : RED_COLOR);
		};
		Common.VoidDelegate showDefenceDiff = delegate
		{
			string diffText = ((Mathf.Abs(def_buff) > 10000000) ? (def_buff / 1000000 + "M") : ((Mathf.Abs(def_buff) > 10000) ? (def_buff / 1000 + "k") : (def_buff+string.Empty)));
			if (def_buff > 0)
			{
				diffText = "+" + diffText;
			}
			if (def_buff != 0)
			{
				_Plus_Stats_TFs["Defence"].text = diffText;
			}
			else
			{
				_Plus_Stats_TFs["Defence"].text = string.Empty;
			}
			_Plus_Stats_TFs["Defence"].color = ((def_buff >= 0) ? GREEN_COLOR : RED_COLOR);
		};
		Common.VoidDelegate showSpeedDiff = delegate
		{
			string diffText = ((Mathf.Abs(sp_buff) > 10000000) ? (sp_buff / 1000000 + "M") : ((Mathf.Abs(sp_buff) > 10000) ? (sp_buff / 1000 + "k") : (sp_buff+string.Empty)));
			if (sp_buff > 0)
			{
				diffText = "+" + diffText;
			}
			if (sp_buff != 0)
			{
				_Plus_Stats_TFs["Speed"].text = diffText;
			}
			else
			{
				_Plus_Stats_TFs["Speed"].text = string.Empty;
			}
			_Plus_Stats_TFs["Speed"].color = ((sp_buff >= 0) ? GREEN_COLOR : RED_COLOR);
		};
		Common.VoidDelegate showRegenDiff = delegate
		{
			string diffText = ((Mathf.Abs(reg_buff) > 10000000) ? (reg_buff / 1000000 + "M") : ((Mathf.Abs(reg_buff) > 10000) ? (reg_buff / 1000 + "k") : (reg_buff+string.Empty)));
			if (reg_buff > 0)
			{
				diffText = "+" + diffText;
			}
			if (reg_buff != 0)
			{
				_Plus_Stats_TFs["Regen"].text = diffText;
			}
			else
			{
				_Plus_Stats_TFs["Regen"].text = string.Empty;
			}
			_Plus_Stats_TFs["Regen"].color = ((reg_buff >= 0) ? GREEN_COLOR : RED_COLOR);
		};
		// Range differences are never abbreviated. A positive value gets "+", a negative one shows
		// its own sign, and zero shows nothing.
		Common.VoidDelegate showRangeDiff = delegate
		{
			if (range_buff > 0)
			{
				_Plus_Stats_TFs["Range"].text = (added ? ("+" + range_buff + string.Empty) : ("+" + range_buff));
			}
			else if (range_buff < 0)
			{
				_Plus_Stats_TFs["Range"].text = string.Empty + range_buff;
			}
			else
			{
				_Plus_Stats_TFs["Range"].text = string.Empty;
			}
			_Plus_Stats_TFs["Range"].color = ((range_buff >= 0) ? GREEN_COLOR : RED_COLOR);
		};
		// With delayed display, the six differences appear one after another at (i+1) × 0.1s: HP
		// at 0.1s through Range at 0.6s. Initializer.StopAllDelayedProcedures cancels any that are
		// still pending.
		if (showInDelay)
		{
			Common.VoidDelegate[] showers = new Common.VoidDelegate[6] { showHpDiff, showAttackDiff, showDefenceDiff, showSpeedDiff, showRegenDiff, showRangeDiff };
			for (int i = 0; i < showers.Length; i++)
			{
				Initializer.WaitForProcedure((float)(i + 1) * BETWEEN_STATS_DELAY, showers[i]);
			}
			return;
		}
		showHpDiff();
		showAttackDiff();
		showDefenceDiff();
		showSpeedDiff();
		showRegenDiff();
		showRangeDiff();
	}

	/// <summary>
	/// Replays experience gained from before to after as a chain of timed steps. There is one step
	/// per level from before.level up to after.level inclusive, then one per added orb. A back
	/// press during the replay sets isCurTweenFinished, finishes at once and shows the final
	/// comparison.
	/// </summary>
	private void AnimateExpBarProgress(MonsterData before, MonsterData after, string back_button = "#back", List<float> addedOrbs = null, bool toElite = false)
	{
		if (addedOrbs == null)
		{
			addedOrbs = new List<float>();
		}
		before.tryGetInbornModificator(after);
		bool isCurTweenFinished = false;
		Common.VoidDelegate action = delegate
		{
			isCurTweenFinished = true;
			FinishAnimating(toElite);
			InitAll(after, before, back_button, false, false, true);
		};
		ButtonEventListener.AddFunctionToButton(backButton, action);
		int levelsGained = after.level - before.level;
		float timeMult = Constants.FUSE_TWEEN_TIME_MULT;
		float startTweenTime = Constants.FUSE_TWEEN_TIME_START;
		float tweenTime = startTweenTime;
		// The delay starts at minus the first duration, so the first step fires at 0. Step
		// durations are start × mult^j with a floor. For example, with start 0.5, mult 0.8 and
		// floor 0.2, steps fire at 0, 0.4 and 0.72.
		float delay = 0f - tweenTime;
		List<float> tween_times = new List<float>();
		int k = 0;
		int j;
		for (j = 0; j <= levelsGained; j++)
		{
			// The first level starts at the experience already earned, and later levels start
			// empty. Every level except the last fills completely, and the last ends at after's
			// experience into its level. For example, 50 into a 200 span fills from 0.25 to 1.
			int startExp = ((j == 0) ? (before.Exp - before.expForPrevLevel) : 0);
			int levelExp = MonsterGrowthHelper.GetExpForGrowthAndLevel(before.growth, before.level + j + 1) - MonsterGrowthHelper.GetExpForGrowthAndLevel(before.growth, before.level + j);
			int endExp;
			if (j == levelsGained)
			{
				endExp = after.Exp - after.expForPrevLevel;
			}
			else
			{
				endExp = levelExp;
			}
			float start_proc = (float)startExp / (float)levelExp;
			float end_proc = (float)endExp / (float)levelExp;
			// If the final level is the maximum, the last step fills the bar completely.
			if (after.level == after.max_level)
			{
				end_proc = 1f;
			}
			// A clone of before raised to before.level + j supplies that step's stats. They are
			// compared against before, so the values stay at before's numbers while the gains
			// grow.
			MonsterData monsterNextLevel = before.Clone();
			monsterNextLevel.tryGetInbornModificator(before);
			monsterNextLevel.ApplyNewLevel(before.level + j);
			tweenTime = Mathf.Max(Constants.FUSE_MIN_TWEEN_TIME, startTweenTime * Mathf.Pow(timeMult, j));
			tween_times.Add(tweenTime);
			delay += tweenTime;
			Common.VoidDelegate deleg = delegate
			{
				if (!isCurTweenFinished)
				{
					k++;
					// k counts fired steps; the step that reaches the last entry calls
					// FinishAnimating. Each bar tween lasts the next step's duration, so it ends
					// as the next step fires. The last step reuses its own duration.
					if (k >= tween_times.Count)
					{
						FinishAnimating(toElite);
					}
					float cur_t = ((k < tween_times.Count) ? tween_times[k] : tween_times[k - 1]);
					InitMonsterStats(monsterNextLevel, before, false, false, true);
					MonsterExp_Bar.sliderValue = start_proc;
					Common.VoidDelegate showLevelUp = delegate
					{
						TweenLabel(LevelUp_TF, LevelUpPosition, Vector3.zero, cur_t / startTweenTime);
					};
					// The level-up label appears from the second step on, when the bar starts a
					// new level. Its animation is shortened in proportion to the step duration.
					if (k > 1)
					{
						showLevelUp();
					}
					HOTween.To(MonsterExp_Bar, cur_t, new TweenParms().Prop("sliderValue", end_proc));
				}
			};
			Initializer.WaitForProcedure(delay, deleg);
		}
		// Orb steps build on a clone at the final level. Their durations restart from the start
		// value.
		MonsterData monsterOrbed = before.Clone();
		monsterOrbed.tryGetInbornModificator(before);
		monsterOrbed.ApplyNewLevel(before.level + levelsGained);
		for (j = 0; j < addedOrbs.Count; j++)
		{
			tweenTime = Mathf.Max(Constants.FUSE_MIN_TWEEN_TIME, startTweenTime * Mathf.Pow(timeMult, j));
			tween_times.Add(tweenTime);
			delay += tweenTime;
			float added = addedOrbs[j];
			Common.VoidDelegate deleg2 = delegate
			{
				if (!isCurTweenFinished)
				{
					k++;
					if (k >= tween_times.Count)
					{
						FinishAnimating(toElite);
					}
					float t = ((k < tween_times.Count) ? tween_times[k] : tween_times[k - 1]);
					// Each orb adds its value to the inborn modifier, creating a GREEN modifier at
					// 0 when none exists. Values accumulate across steps; for example, orbs 0.05
					// and 0.05 give 0.05 and then 0.10.
					if (!monsterOrbed.HasInbornModifier)
					{
						monsterOrbed.inbornModificator = new InbornModifierObscured();
						monsterOrbed.inbornModificator.modifierType = ModifierType.GREEN;
						monsterOrbed.inbornModificator.modifier = 0f;
					}
					monsterOrbed.inbornModificator.modifier = added + monsterOrbed.inbornModificator.modifier;
					InitMonsterStats(monsterOrbed, before, false, false, true);
					TweenLabel(orbAddedTf, orbAddedPosition, Vector3.zero, t / startTweenTime);
				}
			};
			Initializer.WaitForProcedure(delay, deleg2);
		}
	}

	/// <summary>
	/// Ends the bar replay. It notifies the fuse window and shows the elite label when requested.
	/// It cancels every pending delayed procedure and kills the bar tween.
	/// </summary>
	private void FinishAnimating(bool showEliteLabel = false)
	{
		FuseWindow.OnFuseTweensFinished();
		becomeEliteLabel.enabled = showEliteLabel;
		Initializer.StopAllDelayedProcedures();
		HOTween.Kill(MonsterExp_Bar);
		// Picks the back handler: advance the level-up queue while its callback is pending,
		// otherwise close the window.
		if (OnAllNewLevelsShowed != null)
		{
			ButtonEventListener.AddFunctionToButton(backButton, tryShowNextWin);
		}
		else
		{
			ButtonEventListener.AddFunctionToButton(backButton, onCloseBtnClick);
		}
	}

	public enum StatsLayout
	{
		NORMAL,
		EXPANDED
	}
}
