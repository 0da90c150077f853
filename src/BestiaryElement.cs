/*
 * Displays one bestiary family: a title and a fixed set of child slots, each holding a Monster and
 * a grade label, filled from a list of monster data. Monsters not yet in KnownBackpackMonsters are
 * tinted black and have their info blocked. RecountFamily later re-tints every slot against that
 * set. Slot lists are found lazily by child name and cached.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Holoville.HOTween;

public class BestiaryElement : MonoBehaviourExt
{
	public UIPanel _Panel;
	private UILabel _title;
	private List<GameObject> _elements;
	private List<Monster> _elementMonsters;
	private List<UILabel> _elementGrades;

	private UILabel title
	{
		get
		{
			return _title ?? (_title = transform.Find("Name").GetComponent<UILabel>());
		}
	}

	private List<GameObject> elements
	{
		get
		{
			// An empty cached list is rebuilt on each access, so a family with no slots searches
			// again every time.
			if (_elements != null && _elements.Count > 0)
			{
				return _elements;
			}

			_elements = new List<GameObject>();
			var allMonstersTr = transform.Find("Elements");
			for (int i = 0; i < allMonstersTr.childCount; i++)
			{
				// Children must be named Element_1 to Element_N, with N equal to the child count,
				// or Find returns null and .gameObject throws.
				_elements.Add(allMonstersTr.Find("Element_"+(i+1)).gameObject);
			}

			return _elements;
		}
	}

	private List<Monster> elementMonsters
	{
		get
		{
			if (_elementMonsters != null && _elementMonsters.Count > 0)
			{
				return _elementMonsters;
			}

			_elementMonsters= new List<Monster>();
			foreach (var el in elements)
			{
				_elementMonsters.Add(el.transform.Find("Monster").GetComponent<Monster>());
			}

			return _elementMonsters;
		}
	}

	private List<UILabel> elementGrades
	{
		get
		{
			if (_elementGrades != null && _elementGrades.Count > 0)
			{
				return _elementGrades;
			}

			_elementGrades = new List<UILabel>();
			foreach (var el in elementMonsters)
			{
				_elementGrades.Add(el.transform.Find("Grade").GetComponent<UILabel>());
			}

			return _elementGrades;
		}
	}

	public void TweenAlpha(float alpha, float time = 0)
	{
		if (time > 0)
		{
			HOTween.To(_Panel, time, new TweenParms().Prop("alpha", alpha));
		}
		else
		{
			_Panel.alpha = alpha;
		}
	}

	public void RecountFamily()
	{
		foreach (var m in elementMonsters)
		{
			// Only recolours; the InfoBlocked flag set by InitFamily is not changed here.
			m.applyColorTint(UserDataStorage.KnownBackpackMonsters.Contains(m.Data.monster_id)
				? Color.white
				: Color.black);
		}

	}

	public void InitFamily(List<MonsterData> monsters)
	{
		// monsters must be non-empty; the first entry's bestiaryGroup names the family.
		title.text = Localization.instance.Get("#bestiary_family_name_" + monsters[0].bestiaryGroup);
		// Monsters beyond the slot count are ignored.
		for (int i = 0; i < monsters.Count && i < elements.Count; i++)
		{
			elements[i].SetActive(true);
			elementMonsters[i].Data = monsters[i];
			elementMonsters[i].InfoBlocked = false;
			if (!UserDataStorage.KnownBackpackMonsters.Contains(monsters[i].monster_id))
			{
				elementMonsters[i].applyColorTint(Color.black);
				elementMonsters[i].InfoBlocked = true;
			}

			// Builds a grade tag such as "[grade_3]" for the label to render.
			elementGrades[i].text = "[grade_" + (int)monsters[i].grade + "]";
		}

		// Starts at monsters.Count, so when there are at least as many monsters as slots this loop
		// does nothing.
		for (int i = monsters.Count; i < elements.Count; i++)
		{
			elements[i].SetActive(false);
		}
	}
}
