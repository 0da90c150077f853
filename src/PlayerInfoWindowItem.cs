/*
 * Displays one achievement row in the player info window; sprite and texts all come from
 * PlayerInfoWindowItemController by achievement type. InitAchieve must run first to set curType,
 * and Reset, UpdateItem and ManualSet then rewrite only the label, using zeros, the controller's
 * current values or a given value.
 */
using UnityEngine;

public class PlayerInfoWindowItem : MonoBehaviourExt {
	private UILabel _Achievement_TF;
	private UILabel _DescrStr_TF;
	private UISprite _AchievementImg;
	private UISprite _PlusImg;

	private UILabel Achievement_TF {get{ if(_Achievement_TF==null) {_Achievement_TF = transform.Find("Achievement_TF").GetComponent<UILabel>();} return _Achievement_TF;}}
	private UILabel DescrStr_TF {get{ if(_DescrStr_TF==null) {_DescrStr_TF = transform.Find("DescrStr_TF").GetComponent<UILabel>();} return _DescrStr_TF;}}
	private UISprite AchievementImg {get{ if(_AchievementImg==null) {_AchievementImg = transform.Find("AchievementImg").GetComponent<UISprite>();} return _AchievementImg;}}
	private UISprite PlusImg {get{ if(_PlusImg==null) {_PlusImg = transform.Find("PlusImg").GetComponent<UISprite>();} return _PlusImg;}}

    public ArchievementsType curType;

	public void InitAchieve(ArchievementsType type) {
		curType = type;
		AchievementImg.spriteName = PlayerInfoWindowItemController.getArchievSpriteByType(type);
		// MakePixelPerfect sets the sprite to its native size; old height divided by the new
		// height gives a factor that restores the old height while keeping the aspect, e.g. old
		// 40, native 80x60 gives 0.5 and 40x30.
		float currentHeight = AchievementImg.transform.localScale.y;
		AchievementImg.MakePixelPerfect();
		float delta = currentHeight / AchievementImg.transform.localScale.y;
		AchievementImg.transform.localScale = new Vector3(delta * AchievementImg.transform.localScale.x, delta * AchievementImg.transform.localScale.y, AchievementImg.transform.localScale.z);
		// The plus image appears only for the UNITSMEGAEVOLVED type.
		PlusImg.gameObject.SetActive(curType == ArchievementsType.UNITSMEGAEVOLVED);
	 	DescrStr_TF.text = string.Empty;
	 	Achievement_TF.text = PlayerInfoWindowItemController.getArchievDescrByTypeAndVal(curType, 0, 0);
	}

	public void Reset() {
		Achievement_TF.text = PlayerInfoWindowItemController.getArchievDescrByTypeAndVal(curType, 0, 0);
	}

	public void UpdateItem() {
		int val1 = PlayerInfoWindowItemController.getArchievVal1ByType(curType);
		int val2 = PlayerInfoWindowItemController.getArchievVal2ByType(curType);
		Achievement_TF.text = PlayerInfoWindowItemController.getArchievDescrByTypeAndVal(curType, val1, val2);
	}

	public void ManualSet(int val) {
		Achievement_TF.text = PlayerInfoWindowItemController.getArchievDescrByTypeAndVal(curType, val, 0);
	}
}
