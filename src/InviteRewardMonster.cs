/*
 * Shows one invite-reward monster card. CreateItem instantiates it from a Resources prefab,
 * parents it, places it at z -1, names it by the data id and calls Init. Child widgets are looked
 * up by name on first access and cached in lazy properties. Init gives the monster data a full
 * mega-evolve inborn modifier, sets the stars, hint and grade, and recentres the star row.
 * SetState writes the invite-count title and lights the card only for the current invite monster.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class InviteRewardMonster : MonoBehaviourExt {
	static GameObject _ItemPref;
	static GameObject ItemPref {
		get {
			if (_ItemPref == null)
				_ItemPref = Resources.Load("Prefabs/InviteRewardMonster") as GameObject;
			return _ItemPref;
		}
	}

	List<UISprite> _EvolutionStars;
	List<UISprite> EvolutionStars {
		get {
			// The list is rebuilt while empty. It expects children named Star_1 through Star_N,
			// one for each child of EvolutionSteps.
			if (_EvolutionStars == null || _EvolutionStars.Count == 0) {
				_EvolutionStars = new List<UISprite>();
				Transform steps = transform.Find ("EvolutionSteps");
				for (int i = 0; i < steps.childCount; i++) {
					UISprite star = steps.Find("Star_" + (i + 1).ToString()).GetComponent<UISprite>();
					_EvolutionStars.Add (star);
				}
			}
			return _EvolutionStars;
		}
	}

	GameObject _EvolutionSteps;
	GameObject EvolutionSteps {
		get {
			if (_EvolutionSteps == null)
				_EvolutionSteps = transform.Find ("EvolutionSteps").gameObject;
			return _EvolutionSteps;
		}
	}
	
	Monster _MonsterImg;
	Monster MonsterImg {
		get {
			if (_MonsterImg == null)
				_MonsterImg = transform.Find ("Monster").GetComponent<Monster>();
			return _MonsterImg;
		}
	}
	
	UILabel _Info_TF;
	UILabel Info_TF {
		get {
			if (_Info_TF == null)
				_Info_TF = transform.Find ("Info_TF").GetComponent<UILabel>();
			return _Info_TF;
		}
	}
	
	UISprite _monster_Light;
	UISprite monster_Light {
		get {
			if (_monster_Light == null)
				_monster_Light = transform.Find("Light").GetComponent<UISprite>();
			return _monster_Light;
		}
	}

	UISprite _plus;
	UISprite plus {
		get {
			return _plus ?? (_plus = transform.Find("Plus").GetComponent<UISprite>());
		}
	}

	UILabel _grade;
	UILabel grade { 
		get { return _grade ?? (_grade = transform.Find("Grade").GetComponent<UILabel>()); }
	}

	public InviteRewardMonsterData Data;

	static Color NORMAL_COLOR = Color.white;
	/// <summary>
	/// White at half brightness, fully opaque.
	/// </summary>
	static Color FADED_COLOR = new Color(NORMAL_COLOR.r * 0.5f,NORMAL_COLOR.g * 0.5f, NORMAL_COLOR.b* 0.5f, 1f);

	public static InviteRewardMonster CreateItem(Transform item_parent, Vector3 coords, InviteRewardMonsterData _data) {
		GameObject softItemObj = UnityEngine.Object.Instantiate(ItemPref) as GameObject;
		softItemObj.transform.parent = item_parent;
		softItemObj.transform.localPosition = new Vector3(coords.x, coords.y, -1);
		softItemObj.transform.localScale = ItemPref.transform.localScale;
		softItemObj.name = "item_" + _data.id;
		InviteRewardMonster softItemScript = softItemObj.GetComponent<InviteRewardMonster>();
		softItemScript.Data = _data;
		softItemScript.Init();
		return softItemScript;
	}

	void Init() {
		MonsterData monsterData = MonsterDataHelper.GetMonsterDataById(Data.reward_monster_id, true);
		monsterData.inbornModificator = monsterData.CreateFullMegaEvolveInbornModifier(false, true);
		for (int i = 0; i < EvolutionStars.Count; i++) {
			// For example, rarity 2 and max rarity 4 give stars 1–2 normal, stars 3–4 faded, and
			// any further stars hidden.
			EvolutionStars[i].color = ((int)monsterData.rarity - 1 >= i) ? NORMAL_COLOR : FADED_COLOR;
			EvolutionStars[i].enabled = ((int)monsterData.max_rarity - 1 >= i);
		}
		// The hint key comes from the lowercased modifier type. %val% and %maxVal% are
		// percentages, so a modifier of 0.25 shows 25.
		plus.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#" + "hint_monster_plus_" + monsterData.inbornModificator.modifierType.ToString().ToLower()).Replace ("%val%", Convert.ToInt32(monsterData.inbornModificator.modifier*100).ToString ()).Replace ("%maxVal%", Convert.ToInt32(monsterData.maxInbornModifier*100).ToString ());
		grade.text = "[grade_" + (int)monsterData.grade + "]";
		// Shifts the row by half the star spacing for each hidden star, so the visible stars stay
		// centred. For example, 5 stars with max rarity 3 and a spacing of 40 shift the row by
		// 40/2*2 = 40. This needs at least two stars.
		float step = (EvolutionStars[1].transform.position.x - EvolutionStars[0].transform.position.x) / 2.0f * (EvolutionStars.Count - (int)monsterData.max_rarity);
		Vector3 steps_pos = EvolutionSteps.transform.position;
		steps_pos.x += step;
		EvolutionSteps.transform.position = steps_pos;
		MonsterImg.Data = monsterData;
		// The light keeps its x and z but moves to the top screen y.
		monster_Light.transform.position =  new Vector3(monster_Light.transform.position.x, Initializer.instance.TopScreenPos(), monster_Light.transform.position.z);
	}
	
	public void SetState(bool cur_invite_monster){
		string str = Localization.instance.Get("#invite_monster_title").Replace ("%inv_count%", Data.invite_num.ToString());
		Info_TF.text = str;
		if(cur_invite_monster)
			monster_Light.enabled = true;
		else
			monster_Light.enabled = false;
	}
}
