/*
 * Fills the script quest variant of a progress element with the quest description, a completed or
 * starting status line, and the reward icon with its count. Child widgets are looked up by path
 * under Decoration on first access and cached.
 */
using UnityEngine;
using Holoville.HOTween;

public class QuestProgressScriptElement : QuestProgressElement 
{
	private UISprite __background = null;
	private UISprite _background {
		get {
			if (__background == null) {
				__background = transform.Find("Decoration/Background").GetComponent<UISprite>();
			}
			return __background;
		}
	}
	private UISprite __rewardImage = null;
	private UISprite _rewardImage {
		get {
			if (__rewardImage == null) {
				__rewardImage = transform.Find("Decoration/RewardImage").GetComponent<UISprite>();
			}
			return __rewardImage;
		}
	}
	private UILabel __rewardCount = null;
	private UILabel _rewardCount {
		get {
			if (__rewardCount == null) {
				__rewardCount = transform.Find("Decoration/RewardCount").GetComponent<UILabel>();
			}
			return __rewardCount;
		}
	}

	public override void InitQuestProgress (QuestData quest)
	{
		descriptionLabel.text = quest.GetDescription();
		progressLabel.text = quest.isCompleted ? Localization.instance.Get("#quest_completed_progress") : Localization.instance.Get("#script_quest_starts");
		_rewardImage.spriteName = quest.reward.GetInterfaceSpriteByType();
		// The count stays empty for a single reward, so a number appears only for quantities above
		// 1.
		_rewardCount.text = quest.reward.quantity > 1 ? quest.reward.quantity + "" : string.Empty;
	}
}
