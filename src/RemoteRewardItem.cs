/*
 * Shows one remote reward row and lets the player collect it. Init builds a localized title from
 * the reward type and its placeholders, shows the time left, picks either the item icon or the
 * monster icon, and labels the accept button. RescaleToWidth fits the separator, the button
 * position and the label widths to a given row width. OnAcceptClick applies and removes the reward
 * at most once per Init, plays a flying reward effect, then either asks RewardsWindow to drop the
 * row or re-initializes it from the same data.
 */
using UnityEngine;
using System.Collections.Generic;
using Unibill.Impl;

public class RemoteRewardItem : MonoBehaviourExt
{
	/// <summary>
	/// Icons are shrunk to at most this height after MakePixelPerfect; smaller icons keep their
	/// natural size.
	/// </summary>
	private static readonly float MAX_REWARD_HEIGHT = 85;
	
	#region Components
    private GameObject _acceptButton;
    private GameObject acceptButton
    {
        get {
            if (_acceptButton == null){
				_acceptButton = transform.Find("AcceptButton").gameObject;
			}
            return _acceptButton;
        }
    }

    private UILabel _title;
    private UILabel title
    {
        get {
            if (_title == null){
				_title = transform.Find("Description/Title_TF").GetComponent<UILabel>();
			}
            return _title;
        }
    }

    private UILabel _description;
    private UILabel description
    {
        get {
            if (_description == null){
				_description = transform.Find("Description/Descr_TF").GetComponent<UILabel>();
			}
            return _description;
        }
    }
	
    private Transform _reward;
    private Transform reward
    {
        get {
            if (_reward == null){
				_reward = transform.Find("Reward");
			}
            return _reward;
        }
    }

    private UISprite _rewardIcon;
    private UISprite rewardIcon
    {
        get {
            if (_rewardIcon == null){
				_rewardIcon = reward.Find("Icon").GetComponent<UISprite>();
			}
            return _rewardIcon;
        }
    }

    private UISprite _rewardMonsterIcon;
    private UISprite rewardMonsterIcon
    {
        get {
            if (_rewardMonsterIcon == null){
				_rewardMonsterIcon = reward.Find("MonsterIcon").GetComponent<UISprite>();
			}
            return _rewardMonsterIcon;
        }
    }

    private UILabel _rewardCount;
    private UILabel rewardCount
    {
        get {
            if (_rewardCount == null){
				_rewardCount = reward.Find("RewardCount").GetComponent<UILabel>();
			}
            return _rewardCount;
        }
    }

    private Transform _separator;
    private Transform separator
    {
        get {
            if (_separator == null){
				_separator = transform.Find("SeparatorContainer/Separator");
			}
            return _separator;
        }
    }

    private Transform _separatorFrame;
    private Transform separatorFrame
    {
        get {
            if (_separatorFrame == null){
				_separatorFrame = transform.Find("SeparatorContainer/Frame/frame");
			}
            return _separatorFrame;
        }
    }
	
    private UILabel _Accept_TF;
    private UILabel Accept_TF
    {
        get {
            if (_Accept_TF == null){
				_Accept_TF = transform.Find("AcceptButton/Accept_TF").GetComponent<UILabel>();
			}
            return _Accept_TF;
        }
    }
	
	#endregion
	private bool isCollected;
	private RemoteRewardData _data;
	
	/// <summary>
	/// Also rerun from OnAcceptClick when removal fails; resetting isCollected here makes the row
	/// clickable again.
	/// </summary>
	public void Init(RemoteRewardData reward)
	{
		isCollected = false;
		_data = reward;
		ButtonEventListener.AddFunctionToButton(acceptButton , new Common.VoidDelegate(OnAcceptClick));
		
		string titleStr = string.Empty;
		// The title key is built from the lowercased reward type, then %friend_name% is filled in.
		if (_data.type == RemoteRewardType.social) {
			string type = _data.reward.Type.ToString().ToLower();
			string key = "#social_reward_" + type + "_title";
			titleStr = Localization.instance.Get(key).Replace("%friend_name%", _data.friend_name);
		} else if (_data.type == RemoteRewardType.rating) {
			// rating_position is zero-based, so position 0 is shown as place 1.
			titleStr = Localization.instance.Get(_data.title).Replace("%place%", (_data.rating_position + 1).ToString());
		} else {
			titleStr = Localization.instance.Get(_data.title);
			// Other titles are filled from the extra JSON object: position is shown one-based,
			// level_id becomes the location name when one is found, and any other key replaces its
			// %key% placeholder. Any exception, such as a null object or a non-numeric position,
			// is swallowed and leaves the replacements made so far.
			try {
				Dictionary<string,object> dic = MiniJSON.jsonDecode(_data.extra) as Dictionary<string, object>;
				foreach (var pair in dic) {
					if (pair.Key == "position") {
						titleStr = titleStr.Replace("%position%", (int.Parse(pair.Value + "") + 1) + "");
					} else if (pair.Key == "level_id") {
						string levelID = pair.Value.ToString();
						MapLevelDataObscured lDataObj = new MapLevelDataObscured(pair.Value.ToString(), "GuildSector");
						if (lDataObj != null) {
							LocationData locData = lDataObj.GetThisLocation();
							if (locData != null) 
								levelID = locData.GetLocationName();
						}
						titleStr = titleStr.Replace("%level_id%", levelID);
					} else {
						titleStr = titleStr.Replace("%"+ pair.Key + "%", pair.Value + "");
					}
				}
				// %name% is filled with the guild name only when the player is in a guild;
				// otherwise it stays in the text.
				if (JalviRo.AllGuildInfo.PlayerInGuild()) {
					titleStr = titleStr.Replace("%name%", JalviRo.AllGuildInfo.GetPlayerGuild(false).name);
				}
			} catch (System.Exception) {}
		}
		title.text = titleStr;
		
		description.text = MyUtil.GetDateFromSecondsPassed(_data.seconds_left);
		// Monster, recipe and warlord recipe rewards use the monster icon; every other type uses
		// the item icon.
		bool isMonsterReward = _data.reward.Type == LevelReward.RewardType.MONSTER || _data.reward.Type == LevelReward.RewardType.RECIPE || _data.reward.Type == LevelReward.RewardType.WARLORD_RECIPE;
		rewardIcon.enabled = !isMonsterReward;
		rewardMonsterIcon.enabled = isMonsterReward;
		rewardCount.text = _data.reward.quantity == 1 ? string.Empty : _data.reward.quantity.ToString();
		if (!isMonsterReward) {
			rewardIcon.spriteName = _data.reward.GetSpriteByType();
			rewardIcon.MakePixelPerfect();
			// Scale is capped at 1: a pixel-perfect height of 170 gives 0.5, ending at 85, while a
			// height of 60 stays unchanged.
			float scale = Mathf.Min(MAX_REWARD_HEIGHT / rewardIcon.transform.localScale.y, 1);
			rewardIcon.transform.localScale *= scale;
		} else {
			// A monster reward shows that monster with its colour; recipe rewards show the monster
			// the recipe gives, without applying its colour.
			if (_data.reward.Type == LevelReward.RewardType.MONSTER) {
				MonsterData mData = MonsterDataHelper.GetMonsterDataById( _data.reward.GetMonsterId(), true );
				rewardMonsterIcon.atlas = AtlasHandler.GetSmallMonsterAtlas(mData.small_atlas_num);
				rewardMonsterIcon.spriteName = mData.image;
				rewardMonsterIcon.MakePixelPerfect();
				rewardMonsterIcon.color = mData.color;
				float scale = Mathf.Min(MAX_REWARD_HEIGHT / rewardMonsterIcon.transform.localScale.y, 1);
				rewardMonsterIcon.transform.localScale *= scale;
				rewardMonsterIcon.transform.localPosition = new Vector3(rewardMonsterIcon.transform.localPosition.x, rewardMonsterIcon.transform.localPosition.y, -0.1f);
			} else {
				MonsterData mData = MonsterDataHelper.GetMonsterDataById( _data.reward.GetRecipedMonsterId(), true );
				rewardMonsterIcon.atlas = AtlasHandler.GetSmallMonsterAtlas(mData.small_atlas_num);
				rewardMonsterIcon.spriteName = mData.image;
				rewardMonsterIcon.MakePixelPerfect();
				float scale = Mathf.Min(MAX_REWARD_HEIGHT / rewardMonsterIcon.transform.localScale.y, 1);
				rewardMonsterIcon.transform.localScale *= scale;
				rewardMonsterIcon.transform.localPosition = new Vector3(rewardMonsterIcon.transform.localPosition.x, rewardMonsterIcon.transform.localPosition.y, -0.1f);
			}
		}
		
		string acceptStr = string.Empty;
		// Energy rewards show Constants.MeatRewardQuantity in the button label, not the reward's
		// own quantity.
		if ( reward.reward.Type == LevelReward.RewardType.ENERGY ) {
			acceptStr = Localization.instance.Get("#accept_energy").Replace("%val%", Constants.MeatRewardQuantity.ToString());
		} else {
			acceptStr = Localization.instance.Get("#accept");
		}
        Accept_TF.text = acceptStr ;
	}
	
	public void RescaleToWidth(float width)
	{
		// The frame's scale is divided by its parent's x scale so that its width in this row's
		// space comes out as width - 37; the separator is scaled directly.
		separatorFrame.transform.localScale = new Vector3((width - 37) / separatorFrame.transform.parent.localScale.x, separatorFrame.transform.localScale.y, separatorFrame.transform.localScale.z);
		separator.transform.localScale = new Vector3(width - 27, separator.transform.localScale.y, separator.transform.localScale.z);
		acceptButton.transform.localPosition = new Vector3(width - 130, acceptButton.transform.localPosition.y, acceptButton.transform.localPosition.z);
		title.lineWidth = (int)width - (int)title.transform.localPosition.x - 160;
		description.lineWidth = (int)width - (int)description.transform.localPosition.x - 306;
	}
	
	private void OnAcceptClick()
	{
		// isCollected blocks repeat clicks until Init runs again.
		if (isCollected) {
			return;
		}
		isCollected = true;
		SoundManager.Play("int_reward",false, 1000, false, 1.0f, false);
		_data.reward.is_megaevolve = true;
		bool isRemoved = false;
		// Taken after is_megaevolve is set and before the reward is applied and removed; this is
		// what the flying effect is given.
		LevelReward appliedReward = _data.reward.Clone();
		// While RewardIsAccepting reports true, nothing is applied or removed, and the row is
		// re-initialized below.
		if (!JalviRo.RewardIsAccepting(_data))
		{
			// apply the reward to the user
			UserDataStorage.ApplyReward(_data.reward, true);
			// once the reward is applied - it appears on the user object, so now we need to delete it from the local cache
			isRemoved = UserDataStorage.RemoveRemoteReward(_data);
			// Gem rewards are also reported with the reward id and quantity.
			if ( _data.reward.Type == LevelReward.RewardType.GEMS )
			{				
				int rew_val = _data.reward.quantity;
				string rew_val_str = rew_val.ToString();
				
				JalviRo.changeGemsAddNew(GemsCommitReasons.REWARDS, _data.id.ToString(), "", rew_val_str, "");
			}
		}
		else
		{
			Debug.LogWarning("RewardIsAccepting: " + _data.ToString());
		}
		
		if (NewLevelWindow.ShouldShow()) {
			NewLevelWindow.ShowNewLevel(null);
		}
		
		// The effect starts 25 units toward negative z from the reward icon and is parented to
		// this row's grandparent.
		Vector3 from = reward.transform.position - new Vector3(0, 0, 25);
		MapRewardEffect.CreateRewardEffect ( transform.parent.parent, from, appliedReward, null, false);
		
		// The row is dropped only when the local cache removal succeeded; otherwise Init reruns on
		// the same data.
		if ( isRemoved == true ) {
			WindowScriptCore<RewardsWindow>.instance.RemoveElement(this);
		} else {
			Init(_data);
		}
	}
}
