/*
 * Presents a newly met monster. ShowNewMonster fills the name, race-and-class line, first-skill
 * text, trigger summary and rarity stars from a MonsterData, opens the window and records the
 * monster's recipe. The OK button starts hidden, and Update reveals it once OK_BUTTON_DELAY
 * seconds have passed. Its click handler removes itself and closes the window. If
 * enablePauseAtHiding was set beforehand, Hide also shows the battlefield pause button again and
 * clears the flag.
 */
using UnityEngine;
using System.Collections.Generic;
using static Common;
public class NewEnemyWindow : WindowScriptCore<NewEnemyWindow>
{
    RarityContainer _MonsterRarContainer;
    RarityContainer MonsterRarContainer
    {
        get
        {
            if (_MonsterRarContainer == null)
            {
                _MonsterRarContainer = transform.Find("RarityContainer").GetComponent<RarityContainer>();
            }
            return _MonsterRarContainer;
        }
    }

    UILabel _Name_TF;
    UILabel Name_TF
    {
        get
        {
            if (_Name_TF == null)
            {
                _Name_TF = transform.Find("Name_TF").GetComponent<UILabel>();
            }
            return _Name_TF;
        }
    }

    UILabel _Description_TF;
    UILabel Description_TF
    {
        get
        {
            if (_Description_TF == null)
            {
                _Description_TF = transform.Find("Description_TF").GetComponent<UILabel>();
            }
            return _Description_TF;
        }
    }

    UILabel _Skill_TF;
    UILabel Skill_TF
    {
        get
        {
            if (_Skill_TF == null)
            {
                _Skill_TF = transform.Find("Skill_TF").GetComponent<UILabel>();
            }
            return _Skill_TF;
        }
    }

    UILabel _SkillChance_TF;
    UILabel SkillChance_TF
    {
        get
        {
            if (_SkillChance_TF == null)
            {
                _SkillChance_TF = transform.Find("Chance_TF").GetComponent<UILabel>();
            }
            return _SkillChance_TF;
        }
    }

    Monster _Suit;
    Monster Suit
    {
        get
        {
            if (_Suit == null)
            {
                _Suit = transform.Find("Monster_Sprite").GetComponent<Monster>();
            }
            return _Suit;
        }
    }

    /// <summary>
    /// Holds the container's starting local x, captured on the first StarContainer read, so each
    /// repositioning in ShowNewMonster is offset from this base instead of adding up across calls.
    /// </summary>
    float LocalStarContainerX;
    Transform _StarContainer;
    Transform StarContainer
    {
        get
        {
            if (_StarContainer == null)
            {
                _StarContainer = transform.Find("StarContainer");
                LocalStarContainerX = _StarContainer.localPosition.x;
            }
            return _StarContainer;
        }
    }

    List<UISprite> _Stars;
    /// <summary>
    /// Expects children named "Star_1" through "Star_N", where N is the container's child count.
    /// Any other child name makes Find return null, and GetComponent then throws.
    /// </summary>
    List<UISprite> Stars 
    {
        get 
        {
            if (_Stars == null)
            {
                _Stars = new List<UISprite>();
                for (int i = 0; i < StarContainer.childCount; ++i)
                {
                    UISprite star = StarContainer.Find("Star_" + (i + 1)).GetComponent<UISprite>();
                    _Stars.Add(star);
                }
            }
            return _Stars;
        }
    }

    GameObject _OkButton;
    GameObject OkButton 
    {
        get 
        {
            if (_OkButton == null)
            {
                _OkButton = transform.Find("OkButton").gameObject;
            }
            return _OkButton;
        }
    }

    public bool enablePauseAtHiding = false;
    private bool countTimer; // Кнопка ОК доступна через N секунд.
    private float timer = 0f;

    const float OK_BUTTON_DELAY = 1f; 

	/// <summary>
	/// Only the first skill is shown, so mon.Skills must hold at least one element. Resetting
	/// countTimer, the timer and the button visibility first restarts the OK delay on every call.
	/// </summary>
	public void ShowNewMonster(MonsterData mon) 
	{
        countTimer = true;
        OkButton.SetActive(false);
        timer = 0;

        Name_TF.color = mon.GetTextColorByRarity();
        Name_TF.text = mon.GetName();

        MonsterRarContainer.SetMonsterData(mon);
        Description_TF.text = Localization.instance.Get("#race_" + mon.race.ToString().ToLower()) + ", " + Localization.instance.Get("#class_" + mon.monster_class.ToString().ToLower());
		Skill_TF.text = mon.Skills[0].GetDescription(mon);

		// Builds "(" followed by the parts joined with ", " and then ")". A comma is added before
		// a part only if something already follows "(". For example, trigger text X plus a delay
		// gives "(X, delay)". A bare "(" or "(, " at the end empties the label instead.
		SkillChance_TF.text = "(";
		SkillChance_TF.text += mon.Skills[0].GetTriggerText();
		if (mon.Skills[0].ShouldShowOnlyChanceInfo())
		{
			if (SkillChance_TF.text != "(") SkillChance_TF.text += ", ";
			SkillChance_TF.text += mon.Skills[0].GetOnlyChanceDescription();
		}
		if (mon.Skills[0].startActingTurns > 0)
		{
			if (SkillChance_TF.text != "(") SkillChance_TF.text += ", ";
			SkillChance_TF.text += mon.Skills[0].GetOnlyDelayDescription();
		}
		if (mon.Skills[0].endActingTurns > 0)
		{
			if (SkillChance_TF.text != "(") SkillChance_TF.text += ", ";
			SkillChance_TF.text += mon.Skills[0].GetOnlyEndsDescription();
		}
		if (mon.Skills[0].moduleActingTurns > 0)
		{
			if (SkillChance_TF.text != "(") SkillChance_TF.text += ", ";
			SkillChance_TF.text += mon.Skills[0].GetOnlyModuleDescription();
		}
		if (SkillChance_TF.text != "(" && SkillChance_TF.text != "(, ") SkillChance_TF.text += ")";
		else SkillChance_TF.text = string.Empty;

		// Shifts the stars right by 16 units for each step that max_rarity is below 7, e.g.
		// max_rarity 5 gives (7-5)*20*0.8 = 32. StarContainer is read before the right-hand side,
		// so LocalStarContainerX is already captured.
		StarContainer.localPosition = new Vector3(LocalStarContainerX + (7 - (int)mon.max_rarity) * 20 * 0.8f, StarContainer.localPosition.y, StarContainer.localPosition.z);
		// Stars below rarity are white, those below max_rarity are grey, and the rest are hidden
		// through alpha 0. For example, rarity 3 and max 5 give indices 0–2 white, 3–4 grey and 5
		// upward hidden.
		for (int i = 0; i < Stars.Count; ++i)
		{
			if (i < (int)mon.rarity)
			{
				Stars[i].color = Color.white;
                Stars[i].alpha = 1f;
			}
			else if (i < (int)mon.max_rarity)
			{
				Stars[i].color = Color.gray;
                Stars[i].alpha = 1f;
			}
			else 
            {
                Stars[i].alpha = 0f;
            }
		}

        // Turns shifts off, assigns the monster data, and sets InfoBlocked as the trailing comment
        // says.
        Suit.UseShifts = false;
        Suit.Data = mon;
        Suit.InfoBlocked = true; // Don't show Suit info on push

		WindowManager.ShowWindow(NewEnemyWindow.NAME);

        ButtonEventListener.AddFunctionToButton(OkButton, OnOkButtonClicked);

        UserDataStorage.AddMonsterRecipe(mon.monster_id);
	}

    /// <summary>
    /// Clicks are ignored until the timer reaches OK_BUTTON_DELAY. The handler unregisters itself
    /// before hiding, and ShowNewMonster registers it again on the next call.
    /// </summary>
    void OnOkButtonClicked()
    {
        if (timer < OK_BUTTON_DELAY)
            return;
        ButtonEventListener.RemoveFunctionFromButton(OkButton);
        HideNewMonster();
    }

	public void HideNewMonster()
	{
        // The isShown guard makes a second call, or a call while the window is closed, do nothing.
        if (isShown)
            WindowManager.HideWindow(NewEnemyWindow.NAME, true);
	}

    public override void Resize()
    {        
        // Puts the window at the screen's right edge position from Initializer before the base
        // resize runs.
        this.transform.position = new Vector3(Initializer.instance.RightScreenPos(), transform.position.y, transform.position.z);
        base.Resize();
    }

    public override void Hide()
    {
        base.Hide();
        if (enablePauseAtHiding)
        {
            enablePauseAtHiding = false;
            BattlefieldWindow.instance.SetPauseVisible(true);
        }
    }

    /// <summary>
    /// Returns true when the window is shown and the click's x plus 20 exceeds the window's x. For
    /// example, with the window at x=100, a click at 85 gives 105 &gt; 100, which is true.
    /// </summary>
    public static bool bgCovers(Vector3 click_place)
    {
        if (NewEnemyWindow.IsInstantiatedAndShown())
        {
            if (click_place.x + 20 > NewEnemyWindow.instance.transform.position.x)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Accumulates frame time only while countTimer is set. When the delay is reached, it stops
    /// counting and shows the OK button, so this happens once per ShowNewMonster call.
    /// </summary>
    void Update()
    {
        if (countTimer)
        {
            timer += Time.deltaTime;
            if (timer >= OK_BUTTON_DELAY)
            {
                countTimer = false;
                OkButton.SetActive(true);
            }
        }
    }
}
