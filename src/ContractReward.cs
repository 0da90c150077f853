/*
 * Sets up a single reward slot in one of four states: a real reward, empty, completed (check
 * sprite) or locked (lock sprite). Child widgets are found by name under this transform on first
 * access and cached in the backing fields. A real reward shows either a sign sprite with a
 * quantity label or a monster image, each resized to fit the slot. A real reward also gets
 * localized tooltip text on the sign's DescriptionShower.
 */
using UnityEngine;

public class ContractReward : MonoBehaviourExt {
	
	
	private UILabel _Reward_TF;
	
	/// <summary>
	/// Looks up the child "Reward_TF" on first access and caches it; each getter below follows the
	/// same lazy-cache pattern.
	/// </summary>
	private UILabel Reward_TF {
		get {
			if (_Reward_TF == null)
				_Reward_TF = transform.Find("Reward_TF").GetComponent<UILabel>();
			return _Reward_TF;
			}
	}
	
	//its image!!!
	private UISprite _RewardMonster;
	
	private UISprite RewardMonster {
		get {
			if (_RewardMonster == null)
				_RewardMonster = transform.Find("RewarMonster").GetComponent<UISprite>();
			return _RewardMonster;
			}
	}
	
	
	private UISprite _RewardRing;
	
	private UISprite RewardRing {
		get {
			if (_RewardRing == null)
				_RewardRing = transform.Find("RewarRing").GetComponent<UISprite>();
			return _RewardRing;
			}
	}
	
	private UISprite _RewarSign;
	
	private UISprite RewarSign {
		get {
			if (_RewarSign == null)
				_RewarSign = transform.Find("RewarSign").GetComponent<UISprite>();
			return _RewarSign;
			}
	}
	
	private DescriptionShower _RewardDescription;
	
	/// <summary>
	/// The DescriptionShower sits on the sign sprite's object, so it is fetched through RewarSign
	/// rather than through transform.Find.
	/// </summary>
	private DescriptionShower RewardDescription {
		get {
			if (_RewardDescription == null)
				_RewardDescription = RewarSign.GetComponent<DescriptionShower>();
			return _RewardDescription;
			}
	}
	
	private BoxCollider _RewardCollider;
	
	private BoxCollider RewardCollider {
		get {
			if (_RewardCollider == null) {
				_RewardCollider = RewarSign.GetComponent<BoxCollider>();
			}
			return _RewardCollider;
			}
	}
	
	/// <summary>
	/// Largest local scale either axis of the sign sprite may keep after MakePixelPerfect.
	/// </summary>
	private static float MAX_IMAGE_SCALE = 60f;
	
	/// <summary>
	/// Target local height for the monster image; the image is scaled to it whether it starts
	/// larger or smaller.
	/// </summary>
	private static float MAX_MONSTER_SCALE = 45f;
	
	/// <summary>
	/// ITEM rewards use the full sprite and other non-monster types the small one. The label shows
	/// only quantities above 1, so quantity 3 shows "3" and quantity 1 shows nothing. The ring
	/// stays disabled in both branches.
	/// </summary>
	public void InitReward (LevelReward reward, bool darked = false) {
		if (reward.Type != LevelReward.RewardType.MONSTER) {
			RewarSign.enabled = true;
			RewardRing.enabled = false;
			
			RewardMonster.enabled = false;
			
			Reward_TF.enabled = true;
			string spriteName = reward.Type == LevelReward.RewardType.ITEM ? reward.GetSpriteByType() : reward.GetSmallSpriteByType();
			RecountRewardSignSprite(spriteName);
			Reward_TF.text = reward.quantity > 1 ? "" + reward.quantity : string.Empty;
		} else if (reward.Type == LevelReward.RewardType.MONSTER) {
			RewarSign.enabled = false;
			RewardRing.enabled = false;
			
			Reward_TF.enabled = false;
			
			RewardMonster.enabled = true;
			
			RecountRewardMonsterSprite(reward.GetMonsterId());
		}
		
		// Any real reward gets a clickable collider, while the empty, completed and locked states
		// disable it.
		RewardCollider.enabled = true;
		// A darked reward dims all four widgets to 0.4 alpha; otherwise they are fully opaque.
		RewarSign.alpha = darked ? 0.4f : 1f;
		RewardRing.alpha = darked ? 0.4f : 1f;
		RewardMonster.alpha = darked ? 0.4f : 1f;
		Reward_TF.alpha = darked ? 0.4f : 1f;
		
		// The localized template has %val% replaced by the quantity and %reward% by the reward's
		// description.
		string descr = Localization.instance.Get("#contract_reward_descr").Replace("%val%", "" + reward.quantity).Replace("%reward%", reward.Description());
		RewardDescription.tipString = descr;
		// The tooltip only responds while the level-choice window reports play as enabled.
		RewardDescription.enabled = WindowScriptCore<ChooseLevelWindow>.instance.playEnabled;
	}
	
	/// <summary>
	/// Hides every widget and the collider; the tooltip text from an earlier InitReward is left as
	/// it was.
	/// </summary>
	public void InitEmptyReward () {
		Reward_TF.enabled = false;
		RewardMonster.enabled = false;
		RewardRing.enabled = false;
		RewarSign.enabled = false;
		
		RewardCollider.enabled = false;
	}
	
	public void InitCompletedReward () {
		Reward_TF.enabled = false;
		RewardMonster.enabled = false;
		RewardRing.enabled = false;
		RewarSign.enabled = true;
		
		RewardCollider.enabled = false;
		
		RecountRewardSignSprite("check");
	}
	
	public void InitLockReward () {
		Reward_TF.enabled = false;
		RewardMonster.enabled = false;
		RewardRing.enabled = false;
		RewarSign.enabled = true;
		
		RewardCollider.enabled = false;
		
		RecountRewardSignSprite("lock_icon");
	}
	
	/// <summary>
	/// Clamps the x axis first, then the y axis, scaling both axes by the same factor so the aspect
	/// ratio is kept. Example: 120x80 gives k=0.5, so 60x40, and y then passes. A 50x90 sprite
	/// passes x, then gets k=60/90, giving about 33.3x60.
	/// </summary>
	private void RecountRewardSignSprite (string spriteName) {
		RewarSign.spriteName = spriteName;
		RewarSign.MakePixelPerfect();
		float curMaxScale = RewarSign.transform.localScale.x;
		if (curMaxScale > MAX_IMAGE_SCALE) {
			float k = MAX_IMAGE_SCALE / curMaxScale;
			RewarSign.transform.localScale = new Vector3(
				RewarSign.transform.localScale.x * k, 
				RewarSign.transform.localScale.y * k, 
				1f
			);
		}
		curMaxScale = RewarSign.transform.localScale.y;
		if (curMaxScale > MAX_IMAGE_SCALE) {
			float k = MAX_IMAGE_SCALE / curMaxScale;
			RewarSign.transform.localScale = new Vector3(
				RewarSign.transform.localScale.x * k, 
				RewarSign.transform.localScale.y * k, 
				1f
			);
		}
	}
	
	private void RecountRewardMonsterSprite (int monsterID) {
		MonsterData data = MonsterDataHelper.GetMonsterDataById(monsterID);

		RewardMonster.atlas = AtlasHandler.GetSmallMonsterAtlas(data.small_atlas_num);
		RewardMonster.spriteName = data.image;
		RewardMonster.MakePixelPerfect();
		
		// Uniform scale so the height becomes exactly 45: a height of 90 gives k=0.5, and a height
		// of 30 gives k=1.5 and enlarges the image.
		float k = MAX_MONSTER_SCALE / RewardMonster.transform.localScale.y;
		RewardMonster.transform.localScale *= k;
		
		// Tints the sprite with the monster's configured color.
		RewardMonster.color = data.color;
		
	}
	
}
