/*
 * Shows one guild boss reward: its long title, a count shown only when the quantity is above one,
 * and either a monster model or an interface sprite, depending on the reward type. SetCountStr can
 * later replace the count text with a range.
 */
using UnityEngine;

public class GuildBossRewardItem : MonoBehaviourExt
{
    [SerializeField]
    UILabel Name_TF;
    [SerializeField]
    UILabel Count_TF;
    [SerializeField]
    UISprite Image;
	[SerializeField]
	Monster MonsterImage;

    public LevelReward levReward;

    public void Init(LevelReward reward)
    {
        levReward = reward;

        Name_TF.text = reward.LongTitle();
        Count_TF.text = reward.quantity.ToString();
        Count_TF.gameObject.SetActive(reward.quantity > 1);

		// Exactly one of the two image views is active: the monster model for monster rewards, the
		// sprite otherwise.
		bool reward_monster = reward.Type == LevelReward.RewardType.MONSTER;
		MonsterImage.gameObject.SetActive (reward_monster);
		Image.gameObject.SetActive (!reward_monster);
		if (reward_monster) {
			var mons = MonsterDataHelper.GetMonsterDataById (reward.GetMonsterId (), true);
			MonsterImage.Data = mons;
		} else {
			var img_name = reward.GetInterfaceSpriteByType ();

			Image.spriteName = img_name;

			// The sprite is resized by height after its name changes, so differently sized icons
			// take the same height.
			MyUtil.ResizeSpriteByHeight (Image);
		}
    }

	/// <summary>
	/// Writes a range such as "2-5" over the count from Init without changing whether the label is
	/// visible, so a quantity of one keeps it hidden.
	/// </summary>
	public void SetCountStr(int min, int max) {
		Count_TF.text = min + "-" + max;
	}
}
