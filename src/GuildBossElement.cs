/*
 * Fills one guild boss raid card from static raid data: the boss monster, a pedestal by max
 * rarity, the name, a contribution and fight-time line, and centred evolution stars. It then picks
 * one of three display states by checking the player's guild level and whether a raid can start
 * now. Child widgets are looked up by name on first use and cached. SetChosen toggles a highlight
 * and is independent of InitData.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuildBossElement : MonoBehaviourExt
{
	/// <summary>
	/// Grey level used to dim the boss model in both the locked and the cooldown state.
	/// </summary>
	const float LockedTint = 0.4f;
	private Monster _Monster_Obj;
	private Monster Monster_Obj {
		get {
			if (_Monster_Obj == null) {
				_Monster_Obj = transform.Find ("Monster").GetComponent<Monster> ();
			}
			return _Monster_Obj;
		}
	}

	private Transform _EvolutionSteps;
	private Transform EvolutionSteps {
		get {
			if (_EvolutionSteps == null) {
				_EvolutionSteps = transform.Find ("EvolutionSteps");
			}
			return _EvolutionSteps;
		}
	}

	List<UISprite> _EvolutionStars;
	private List<UISprite> EvolutionStars {
		get {
			if (_EvolutionStars == null || _EvolutionStars.Count == 0) {
				_EvolutionStars = new List<UISprite> ();
				Transform steps = EvolutionSteps;
				for (int i = 0; i < steps.childCount; i++) {
					UISprite _Star = steps.Find ("Star_" + (i + 1).ToString ()).GetComponent<UISprite> ();
					_EvolutionStars.Add (_Star);
				}
			}
			return _EvolutionStars;
		}
	}

	private UISprite _Postament;
	private UISprite Postament {
		get {
			if (_Postament == null) {
				_Postament = transform.Find ("Postament").GetComponent<UISprite> ();
			}
			return _Postament;
		}
	}

	private UISprite _Light;
	private UISprite Light {
		get {
			if (_Light == null) {
				_Light = transform.Find ("Light").GetComponent<UISprite> ();
			}
			return _Light;
		}
	}

	private UILabel _BossName_TF;
	private UILabel BossName_TF {
		get {
			if (_BossName_TF == null) {
				_BossName_TF = transform.Find ("BossName_TF").GetComponent<UILabel> ();
			}
			return _BossName_TF;
		}
	}

	private UILabel _ConPoints_TF;
	private UILabel ConPoints_TF {
		get {
			if (_ConPoints_TF == null) {
				_ConPoints_TF = transform.Find ("ConPoints_TF").GetComponent<UILabel> ();
			}
			return _ConPoints_TF;
		}
	}

	private GameObject _LockContainer;
	private GameObject LockContainer {
		get {
			if (_LockContainer == null) {
				_LockContainer = transform.Find ("LockContainer").gameObject;
			}
			return _LockContainer;
		}
	}

	/// <summary>
	/// Star row shift from the previous InitData, undone before the next shift so the row does not
	/// drift on repeated calls.
	/// </summary>
	float _starDelta = 0f;

	/// <summary>
	/// Only the Light child's active state changes; the lock or cooldown display is left as it was.
	/// </summary>
	public void SetChosen (bool chosen) {
		Light.gameObject.SetActive (chosen);
	}

	public void InitData (GuildBossRaidDataStatic bossRaidData) {
		// A null entry hides the card.
		if (bossRaidData == null) {
			gameObject.SetActive (false);
			return;
		}

		gameObject.SetActive (true);

		MonsterData boss = bossRaidData.bossMonster;

		// The boss model is only reassigned when the monster id differs from the one already
		// shown.
		if (Monster_Obj.Data == null || Monster_Obj.Data.monster_id != boss.monster_id) {
			Monster_Obj.Data = boss;
		}

		Postament.spriteName = MonsterData.StatBGSpriteByRarity (boss.max_rarity);

		BossName_TF.text = boss.GetName ();
		var totalContribution = bossRaidData.GetTotalContribution ();
		// The fight duration is truncated to whole seconds before formatting, and both values are
		// put into one localized template.
		var fightTimeStr = MyUtil.GetTimeFormatDaysOnly ((long)bossRaidData.fightTime.TotalSeconds);
		ConPoints_TF.text = Localization.instance.Get ("#guild_boss_raid_descr")
		                               .Replace ("%contr%", totalContribution.ToString ())
		                               .Replace ("%time%", fightTimeStr);

		//Stars
		Color white = Color.white;
		Color hided = new Color (white.r * 0.5f, white.g * 0.5f, white.b * 0.5f, 1f);
		for (int i = 0; i < EvolutionStars.Count; i++) {
			// Stars at index >= rarity are dimmed and those at index >= max_rarity are hidden,
			// e.g. rarity 3 and max 4 gives three white stars, one dim star and the rest hidden.
			EvolutionStars [i].color = ((int)boss.rarity - 1 < i) ? hided : white;
			EvolutionStars [i].enabled = ((int)boss.max_rarity - 1 < i) ? false : true;
		}
		// Half a star spacing per hidden star centres the visible stars; with spacing d, five
		// stars and max 4 the shift is d/2. At least two stars must exist for index 1.
		float shift = (EvolutionStars [1].transform.position.x - EvolutionStars [0].transform.position.x) / 2 * (EvolutionStars.Count - (int)boss.max_rarity);
		Vector3 evo_pos = EvolutionSteps.position;
		evo_pos.x += shift - _starDelta;
		EvolutionSteps.position = evo_pos;
		_starDelta = shift;

		// Блокируем босса
		int cur_guild_level = JalviRo.AllGuildInfo.GetPlayerGuild (false).level;
		// Precedence is locked, then cooldown, then normal. A boss above the guild's level shows
		// the lock overlay even while a raid cooldown is running.
		bool bossLocked = bossRaidData.IsLocked (cur_guild_level);
		bool onCooldown = !JalviRo.AllGuildInfo.CanStartBossRaid ();
		if (bossLocked) {
			SetLocked ();
		} else if (onCooldown) {
			SetCooldown ();
		} else {
			SetNormal ();
		}
	}

	/// <summary>
	/// Both the name and the contribution labels are hidden, the lock overlay is shown and the
	/// model is tinted grey.
	/// </summary>
	private void SetLocked () {
		LockContainer.SetActive (true);
		BossName_TF.gameObject.SetActive (false);
		ConPoints_TF.gameObject.SetActive (false);
		Color col = new Color (LockedTint, LockedTint, LockedTint);
		Monster_Obj.applyColorTint (col);
	}

	/// <summary>
	/// Same grey tint and hidden labels as the locked state, but without the lock overlay.
	/// </summary>
	private void SetCooldown () {
		LockContainer.SetActive (false);
		BossName_TF.gameObject.SetActive (false);
		ConPoints_TF.gameObject.SetActive (false);
		Color col = new Color (LockedTint, LockedTint, LockedTint);
		Monster_Obj.applyColorTint (col);
	}

	/// <summary>
	/// Each InitData ends in one of these three states, so a card reused after a locked boss gets
	/// its labels, overlay and white tint back here.
	/// </summary>
	private void SetNormal () {
		LockContainer.SetActive (false);
		BossName_TF.gameObject.SetActive (true);
		ConPoints_TF.gameObject.SetActive (true);
		Color col = Color.white;
		Monster_Obj.applyColorTint (col);
	}
}
