/*
 * Fills one friend-monster card from a MonsterData: the monster view, a pedestal sprite by max
 * rarity, the level label, an optional inborn-bonus icon with a hint, and a row of evolution
 * stars. Child widgets are found by name under this transform the first time they are used and
 * then cached. InitData may be called again for a new monster on the same card, so the star row
 * offset from the last call is kept in _starDelta and undone before the new offset is applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FriendWarlordElement : MonoBehaviourExt
{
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
	/// <summary>
	/// The list is rebuilt whenever it is empty, so a star container with no children is searched
	/// again on every access. Stars must be named Star_1 to Star_n with no gaps, where n is the
	/// child count.
	/// </summary>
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
	private UILabel _Level_TF;
	private UILabel Level_TF {
		get {
			if (_Level_TF == null) {
				_Level_TF = transform.Find ("Level_TF").GetComponent<UILabel> ();
			}
			return _Level_TF;
		}
	}
	private UISprite __inbornSprite;
	private UISprite _inbornSprite {
		get { return __inbornSprite ?? (__inbornSprite = transform.Find ("Inborn").GetComponent<UISprite> ()); }
	}
	private DescriptionShower __inbornDescr;
	private DescriptionShower _inbornDescr {
		get { return __inbornDescr ?? (__inbornDescr = _inbornSprite.GetComponent<DescriptionShower> ()); }
	}

	/// <summary>
	/// Holds the x shift applied on the previous InitData, so repeated calls move the row by the
	/// difference instead of piling shifts up.
	/// </summary>
	float _starDelta = 0f;

	public void InitData (MonsterData monster) {
		// A null monster hides the whole card; callers can use this to blank out unused slots.
		if (monster == null) {
			gameObject.SetActive (false);
			return;
		}

		gameObject.SetActive (true);

		// The monster view is only reassigned when the id changes, so refreshing the same monster
		// keeps its current view.
		if (Monster_Obj.Data == null || Monster_Obj.Data.monster_id != monster.monster_id) {
			Monster_Obj.Data = monster;
		}

		Postament.spriteName = MonsterData.StatBGSpriteByRarity (monster.max_rarity);
		Level_TF.text = monster.level.ToString ();

		if (monster.HasInbornModifier) {
			_inbornDescr.gameObject.SetActive (true);
			_inbornSprite.spriteName = InbornModifierObscured.GetSpriteByType (monster.inbornModificator.modifierType);
			var buffKey = monster.inbornModificator.modifierType.ToString ().ToLower ();
			// The hint key is built from the lowercased modifier type, and values are fractions
			// turned into whole percents, e.g. a modifier of 0.15 shows as 15.
			_inbornDescr.tipString = Localization.instance.Get ("#hint_monster_plus_" + buffKey)
			                        .Replace ("%val%", Convert.ToInt32 (monster.inbornModificator.modifier * 100f).ToString ())
			                        .Replace ("%maxVal%",
				Convert.ToInt32 (monster.maxInbornModifier * 100f).ToString ());
        } else {
			_inbornDescr.gameObject.SetActive (false);
		}

		//Stars
		Color white = Color.white;
		Color hided = new Color (white.r * 0.5f, white.g * 0.5f, white.b * 0.5f, 1f);
		for (int i = 0; i < EvolutionStars.Count; i++) {
			// Star i is dimmed when i >= rarity and hidden when i >= max_rarity. For example, with
			// rarity 2 and max 4 on five stars, stars 0 and 1 are white, 2 and 3 are dim, and 4 is
			// hidden.
			EvolutionStars [i].color = ((int)monster.rarity - 1 < i) ? hided : white;
			EvolutionStars [i].enabled = ((int)monster.max_rarity - 1 < i) ? false : true;
		}
		// Centres the visible stars by moving the row half a star spacing for each hidden star.
		// With spacing d, five stars and max rarity 3, shift = d/2 * 2 = d. Index 1 is read, so at
		// least two stars must exist.
		float shift = (EvolutionStars [1].transform.position.x - EvolutionStars [0].transform.position.x) / 2 * (EvolutionStars.Count - (int)monster.max_rarity);
		Vector3 evo_pos = EvolutionSteps.position;
		evo_pos.x += shift - _starDelta;
		EvolutionSteps.position = evo_pos;

		EvolutionSteps.GetComponent<DescriptionShower> ().tipString = Localization.instance.Get ("#hint_stars_" + (int)monster.max_rarity);
		_starDelta = shift;
	}
}
