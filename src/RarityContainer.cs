using UnityEngine;

/// <summary>
/// Badge showing a monster's rarity short name and colour.
/// </summary>
public class RarityContainer : MonoBehaviourExt
{
    UILabel _Rarity_Label;
	UILabel Rarity_Label
    {
        get {
            if (_Rarity_Label == null){
				_Rarity_Label = transform.Find("Rarity_Label").GetComponent<UILabel>();
			}
            return _Rarity_Label;
        }
    }
	
	UISprite _Rarity_BG;
	UISprite Rarity_BG
    {
        get {
            if (_Rarity_BG == null){
				_Rarity_BG = transform.Find("Rarity_BG").GetComponent<UISprite>();
			}
            return _Rarity_BG;
        }
    }
	
	MonsterData.Grade curGrade;
	bool hasGrade;
	public void SetMonsterData(MonsterData mon) 
	{
		// Skips the update when the grade has not changed. A fresh container always sets the label
		// on its first call.
		if (hasGrade && curGrade == mon.grade) {
			return;
		}
        Rarity_Label.text = mon.GetRarityShortName();
        Rarity_BG.color = mon.GetSpriteColorByRarity();
        curGrade = mon.grade;
        hasGrade = true;
	}
}
