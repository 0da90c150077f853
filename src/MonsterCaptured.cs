/*
 * Builds and drives one slot of a capture display: a prefab instance showing a monster with its
 * evolution stars, rarity, inborn bonus and a look that depends on its capture state. CreateItem
 * instantiates the shared prefab, positions it and calls Init, which styles the slot for the
 * starting State. Capture later decides success, animates a check or cross at once, and after a
 * 0.5 second wait applies the success or failure look and reports to CaptureInfoWindow. Child
 * objects are found by name on first access and cached, so the prefab must contain every named
 * child.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;

public class MonsterCaptured : MonoBehaviourExt
{
	public enum State
	{
		None,
		CanCapture,
		Dead,
		Captured,
		Failed,
		Show
	}

	public Vector2 initialMonsterCoords;
	public int index;

	#region Static data
	/// <summary>
	/// Horizontal spacing used by InitStars to shift the star row so the visible stars are
	/// centered.
	/// </summary>
	const float StarGap = 12;

	static GameObject __pref;

	/// <summary>
	/// Loaded from Resources on first access and kept in a static field, so every instance clones
	/// the same prefab.
	/// </summary>
	static GameObject _pref
	{
		get
		{
			if(__pref == null)
			{
				__pref = (GameObject)Resources.Load("Prefabs/MonsterCaptured");
			}

			return __pref;
		}
	}
	#endregion

	#region Controls

	#region Data
	Monster _monster;
	Monster monster
	{
		get
		{
			// Each control below is looked up by child name the first time it is read and then
			// reused from its backing field.
			return _monster ?? (_monster = transform.Find("Monster").GetComponent<Monster>());
		}
	}

	Transform _evoSteps;
	Transform evoSteps
	{
		get
		{
			return _evoSteps ?? (_evoSteps = transform.Find("EvolutionSteps"));
		}
	}

	List<UISprite> _evoStepsStars;
	/// <summary>
	/// Walks the children of EvolutionSteps by name, so list index i holds Star_(i+1); children
	/// must be named Star_1 through Star_N with no gaps.
	/// </summary>
	List<UISprite> evoStepsStars
	{
		get
		{
			if(_evoStepsStars != null)
			{
				return _evoStepsStars;
			}
			
			_evoStepsStars = new List<UISprite>();
			for(int i = 0; i < evoSteps.childCount; i++)
			{
				_evoStepsStars.Add(evoSteps.Find("Star_" + (i + 1)).GetComponent<UISprite>());
			}
			
			return _evoStepsStars;
		}
	}
	
	UILabel _captureResult;
	UILabel captureResult
	{
		get
		{
			return _captureResult ?? (_captureResult = transform.Find("CaptureResult_TF").GetComponent<UILabel>());
		}
	}
	
	UILabel _evoIndicator;
	UILabel evoIndicator
	{
		get
		{
			return _evoIndicator ?? (_evoIndicator = transform.Find("EvoIndicator").GetComponent<UILabel>());
		}
	}

	RarityContainer _rarContainer;
	RarityContainer rarContainer
	{
		get
		{
			return _rarContainer ?? (_rarContainer = transform.Find("RarityContainer").GetComponent<RarityContainer>());
		}
	}

	UILabel _inbornLabel;
	UILabel inbornLabel
	{
		get
		{
			return _inbornLabel ?? (_inbornLabel = transform.Find("InbornLabel").GetComponent<UILabel>());
		}
	}

	UILabel _rarityLabel;
	UILabel rarityLabel
	{
		get
		{
			return _rarityLabel ?? (_rarityLabel = transform.Find("Rarity_TF").GetComponent<UILabel>());
		}
	}

	UISprite _inbornPlus;
	UISprite inbornPlus
	{
		get
		{
			return _inbornPlus ?? (_inbornPlus = transform.Find("Plus").GetComponent<UISprite>());
		}
	}

	UISprite _place;
	UISprite place
	{
		get
		{
			return _place ?? (_place = transform.Find("Stat_BG").GetComponent<UISprite>());
		}
	}

	ParticleSystem _stars;
	ParticleSystem stars
	{
		get
		{
			return _stars ?? (_stars = transform.Find("Stars").GetComponent<ParticleSystem>());
		}
	}

	UISprite _light;
	UISprite lightImage
	{
		get
		{
			return _light ?? (_light = transform.Find("Light").GetComponent<UISprite>());
		}
	}
	
	UISprite _resultImage;
	UISprite resultImage
	{
		get
		{
			return _resultImage ?? (_resultImage = transform.Find("ResultImage").GetComponent<UISprite>());
		}
	}
	#endregion


	#region Objects
	public GameObject unsummonButton;
	public GameObject rightFire;

	#endregion

	#endregion

	public MonsterData monData { get; private set; }

	public State state { get; private set; }

	#region Create Item
	/// <summary>
	/// The z coordinate is always forced to -1, ignoring coords.z, and the scale is the prefab's
	/// own scale times scaleMult.
	/// </summary>
	public static MonsterCaptured CreateItem(Transform item_parent, Vector3 coords, MonsterData monster, State state, int index, Vector2 initialMonsterCoords, bool canUnsummon, float scaleMult = 1)
	{
		GameObject item_obj = (GameObject)GameObject.Instantiate(_pref);
		item_obj.transform.parent = item_parent;
		item_obj.transform.localPosition = new Vector3(coords.x, coords.y, -1);
		item_obj.transform.localScale = _pref.transform.localScale * scaleMult;
		item_obj.name = "item_" + monster.monster_id;

		MonsterCaptured item = item_obj.GetComponent<MonsterCaptured>();
		item.Init(monster, state, index, initialMonsterCoords, canUnsummon);
		return item;
	}
	#endregion

	#region Methods
	public void Capture(bool guaranteed = false)
	{
		// A guaranteed or easily capturable monster skips the random roll entirely.
		bool isCaptured = guaranteed || monData.isEasyCapturable;

		if (!isCaptured)
		{
			float captureCoef = UserDataStorage.currentLevel != null ? UserDataStorage.currentLevel.capture_coef : 1;
			float levelCaptureMod = monData.inbornModificator != null && monData.inbornModificator.modifierType == ModifierType.GOLD ? Constants.elite_capture_chance_modif : 1;
			// Chance is the product of base chance, level coefficient, gold-inborn multiplier and
			// booster bonus, capped at 1. For example 0.4 × 1.5 × 1 × 1 gives 0.6; a product of
			// 1.2 becomes 1.
			float point = Mathf.Min(1, monData.capture_chance * captureCoef * levelCaptureMod * UserDataStorage.TimeBoosterBonuses.CaptureChanceBonus);
			int randomInt = Common.GetRandomInt();
			isCaptured = Common.IsChance(point, randomInt);
		}

		SkillEffect.EffectType effectType;

		if (isCaptured)
		{
			SoundManager.Play("int_summon_suc");

			state = State.Captured;
			effectType = SkillEffect.EffectType.CAPTURE_SUCSESS;
		}
		else
		{
			SoundManager.Play("int_summon_fail");
			state = State.Failed;
			effectType = SkillEffect.EffectType.CAPTURE_FAIL;
		}

		resultImage.enabled = true;
		resultImage.spriteName = isCaptured ? "check" : "cross_red";
		resultImage.MakePixelPerfect();
		// After pixel-perfect sizing the red cross is halved. The current scale is then saved as
		// the target, doubled, and tweened back over 0.2 seconds, so the icon appears to shrink
		// into place.
		resultImage.transform.localScale *= isCaptured ? 1 : 0.5f;
		Vector3 initialLocalScale = resultImage.transform.localScale;
		resultImage.transform.localScale *= 2;
		HOTween.To(resultImage.transform, 0.2f, new TweenParms().Prop("localScale", initialLocalScale));

		// Runs after the 0.5 second wait, reading the isCaptured value from this call. Success
		// restores full opacity, shows the star particles only for grade B or higher, records the
		// monster with UserDataStorage and shows the evolution stars. Failure dims the slot to 0.3
		// alpha and hides them.
		Common.VoidDelegate onComplete = delegate
		{
			if (isCaptured)
			{
				captureResult.text = string.Empty;
				monster.applyColorTintWithAlpha(Color.white);
				place.alpha = 1;
				lightImage.enabled = true;
				stars.gameObject.SetActive(monData.grade >= MonsterData.Grade.B);
				UserDataStorage.AddCapturedMonster(monData);
				evoSteps.gameObject.SetActive(true);
				rarityLabel.text = monster.Data.GetRarityByFullName();
			}
			else
			{
				captureResult.text = Localization.instance.Get("#capture_monster_failed");
				rarityLabel.text = string.Empty;
				place.color = new Color(1, 1, 1, 0.3f);
				monster.applyColorTintWithAlpha(new Color(1, 1, 1, 0.3f));
				evoSteps.gameObject.SetActive(false);
			}

			CaptureInfoWindow.instance.MonsterCaptured(monData, isCaptured);
		};

		// Called right away, before the delayed callback reports the result through
		// MonsterCaptured.
		CaptureInfoWindow.instance.PrepareCapture(monData);
		Initializer.WaitForProcedure(0.5f, onComplete);

		// The effect starts immediately at the monster's local x and y with z 0, in parallel with
		// the delayed result.
		SkillEffect.CreateEffect(transform, new Vector3(monster.transform.localPosition.x, monster.transform.localPosition.y, 0), effectType, true, true);
	}

	/// <summary>
	/// InitStars runs first and switches the evolution row on. The Dead branch then hides it again.
	/// Captured, Failed and None get no state-specific styling here beyond the common setup.
	/// </summary>
	void Init(MonsterData mon, State s, int index, Vector2 initialMonsterCoords, bool canUnsummon)
	{
		state = s;
		monData = mon;
		monster.Data = mon;
		this.index = index;
		this.initialMonsterCoords = initialMonsterCoords;

		InitStars();

		rarityLabel.text = mon.GetRarityByFullName();
		Color rarColor = Constants.MONSTER_RARITY_COLORS[monData.grade];
		rarityLabel.color = rarColor;
		stars.startColor = rarColor;

		// Only the y coordinate changes, to the top of the screen; x and z are kept.
		lightImage.transform.position = new Vector3(lightImage.transform.position.x, Initializer.instance.TopScreenPos(), lightImage.transform.position.z);

		rightFire.SetActive(!canUnsummon);
		unsummonButton.SetActive(canUnsummon);
		// The click handler is attached even when the button is hidden because unsummoning is not
		// allowed.
		ButtonEventListener.AddFunctionToButton(unsummonButton, OnUnsummonClicked);
		
		if(state == State.Dead)
		{
			evoSteps.gameObject.SetActive(false);
			resultImage.enabled = true;
			resultImage.spriteName = "cross_red";
			resultImage.MakePixelPerfect();
			resultImage.transform.localScale *= 0.5f;
			lightImage.enabled = false;
			stars.gameObject.SetActive(false);
			place.color = new Color(1, 1, 1, 0.3f);
			monster.applyColorTintWithAlpha(new Color(1, 1, 1, 0.3f));
			rarityLabel.text = string.Empty;
			captureResult.text = Localization.instance.Get("#capture_monster_dead");
		}
		else if(state == State.CanCapture)
		{
			resultImage.enabled = false;
			lightImage.enabled = false;
			stars.gameObject.SetActive(false);
			place.color = new Color(1, 1, 1, 0.5f);
			monster.applyColorTintWithAlpha(new Color(1, 1, 1, 0.5f));
			captureResult.text = string.Empty;
		}
		else if(state == State.Show)
		{
			resultImage.enabled = false;
			lightImage.enabled = true;
			stars.gameObject.SetActive(monData.grade >= MonsterData.Grade.B);
			place.color = Color.white;
			monster.applyColorTintWithAlpha(Color.white);
			captureResult.text = string.Empty;
		}

		// The EVO marker shows only for monsters of the EVO class.
		evoIndicator.enabled = monData.monster_class == MonsterData.Class.EVO;

		rarContainer.SetMonsterData(monData);

		// Without an inborn bonus the plus icon is hidden and the label cleared, so a reused slot
		// shows no leftover bonus text.
		if(monData.inbornModificator != null && mon.inbornModificator.HasInbornBonus())
		{
			inbornLabel.text = monData.inbornModificator.GetInbornTypeDescrCatch();

			inbornPlus.gameObject.SetActive(true);
			inbornPlus.spriteName = InbornModifierObscured.GetSpriteByType(monData.inbornModificator.modifierType);
			inbornPlus.GetComponent<DescriptionShower>().tipString = monData.GetInbornModifiersDescr();
		}
		else
		{
			inbornPlus.gameObject.SetActive(false);
			inbornLabel.text = string.Empty;
		}
	}

	void OnUnsummonClicked()
	{
		// RemoveCapture receives this slot's index minus one.
		CaptureInfoWindow.RemoveCapture(index - 1);
	}

	void InitStars()
	{
		evoSteps.gameObject.SetActive(true);
		// Shifts the row left by half the span of max_rarity stars. With max_rarity 5: -(4 / 2) ×
		// 12 = -24, which centers five stars laid out 12 apart.
		evoSteps.localPosition = new Vector3(-(((int) monData.max_rarity - 1) / 2f) * StarGap, evoSteps.localPosition.y, evoSteps.localPosition.z);

		// Earned stars are white, unearned ones up to max_rarity are grey, and the rest are
		// hidden. With rarity 2, max 4 and 5 children, stars 0–1 are white, 2–3 grey and 4 hidden.
		// max_rarity must not exceed the child count.
		for(int i = 0; i < (int)monData.rarity; i++)
		{
			evoStepsStars[i].gameObject.SetActive(true);
			evoStepsStars[i].color = Color.white;
		}

		for(int i = (int)monData.rarity; i < (int)monData.max_rarity; i++)
		{
			evoStepsStars[i].gameObject.SetActive(true);
			evoStepsStars[i].color = Color.grey;
		}

		for(int i = (int)monData.max_rarity; i < evoStepsStars.Count; i++)
		{
			evoStepsStars[i].gameObject.SetActive(false);
		}
	}

	#endregion
}
