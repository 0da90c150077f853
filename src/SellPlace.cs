/*
 * A sell window slot that holds one monster picture. InitSellPlace shows a monster and takes it
 * out of the backpack, and OnPlaceClick empties the slot and hands the monster back to SellWindow.
 * ShowSellEffect plays smoke, then flies a coin effect for the sell price scaled by
 * Constants.sell_price_modifier toward the gold bar.
 */
using UnityEngine;
using Holoville.HOTween;

public class SellPlace : MonoBehaviourExt
{
    Monster _Monster_Pic;
    public Monster Monster_Pic
    {
        get {
            if (_Monster_Pic == null){
				_Monster_Pic = transform.Find("Monster").GetComponent<Monster>();
			}
            return _Monster_Pic;
        }
    }

    UISprite _PlaceImg;
    UISprite PlaceImg
    {
        get {
            if (_PlaceImg == null){
				_PlaceImg = transform.Find("PlaceImg").GetComponent<UISprite>();
			}
            return _PlaceImg;
        }
    }
	
    /// <summary>
    /// A slot counts as filled only with picture data whose monster_id is above 0.
    /// </summary>
    public bool HasMonster {
        get {
            return Monster_Pic.Data != null && Monster_Pic.Data.monster_id > 0;
        }
    }
	
    public void InitSellPlace(MonsterData monster)
    {
		Monster_Pic.gameObject.SetActive(monster.monster_id > 0);
        // The picture data is replaced only when real_id or monster_id differs, so reassigning the
        // same monster keeps the current picture. Monster_Pic.Data must not be null here.
        bool changeInfo = Monster_Pic.Data.real_id != monster.real_id || !(Monster_Pic.Data.monster_id == monster.monster_id);
        if (changeInfo)
        {
			Monster_Pic.Data = monster;
		}
        // Only a nonzero monster_id is taken out of the backpack, so an empty placeholder removes
        // nothing.
        if (monster.monster_id != 0)
        {
        	UserDataStorage.RemoveMonsterFromBackpack(monster, false);
		}
    }
	
	public void ShowSellEffect(){
		SkillEffect.CreateEffect(transform, Vector3.zero, SkillEffect.EffectType.SMOKE, true, true);
		// The cast truncates: a sell price of 75 with a modifier of 0.5 gives 37 coins.
		LevelReward reward = new LevelReward(LevelReward.RewardType.COIN, (int)(Monster_Pic.Data.GetSellPrice() * Constants.sell_price_modifier));
		Debug.Log("Constants.sell_price_modifier = " + Constants.sell_price_modifier);
		GameObject rewardFX = SkillEffect.CreateEffect(transform, Vector3.zero, SkillEffect.EffectType.MONEY_PICKUP, true, true);
		Vector3 to = FlyReward.TakeRewardEndPosition ( reward, transform.position, false );
		to.z = TopPanel.goldBarPosition.z;	
		rewardFX.layer = gameObject.layer;		
		// After a 0.25 s delay the coin effect flies 0.7 s to a point 165 units above the end
		// position, at the gold bar's z.
		HOTween.To(rewardFX.transform, 0.7f, new TweenParms().Prop("position", to + new Vector3(0, 165, 0)).Ease(EaseType.EaseInOutCubic).Delay(0.25f));	
	}
	
	public void OnPlaceClick()
    {
        if (WindowScriptCore<SellWindow>.instance.HasWindowsOverThis())
            return;
        if (HasMonster) {
            SoundManager.Play("int_monster_place",false, 1000, false, 1.0f, false);
            // The data is saved before Empty replaces it, so SellWindow gets the monster that was
            // in the slot.
            MonsterData sellMonster = Monster_Pic.Data;
            Empty();
            WindowScriptCore<SellWindow>.instance.RemoveSellMonster(sellMonster, true);
        }
    }

    public void Empty()
    {
        // A fresh MonsterData goes through InitSellPlace; its monster_id decides whether the
        // picture is hidden and the slot reads as empty.
        InitSellPlace(new MonsterData());
    }
}
