using UnityEngine;

/// <summary>
/// A monster's picture in a backpack place, with a label for the number of copies it stands for.
/// </summary>
public class ReserveMonster : Monster
{
	private UILabel _label;

	public UILabel Label
	{
		get
		{
			if (_label == null)
				_label = transform.Find("Label").GetComponent<UILabel>();
			return _label;
		}
	}

	/// <summary>
	/// Shows the monster's picture and, for more than one copy, their number.
	/// </summary>
	public void InitIcons(int count = 1)
	{
		if (Data == null) return;
		Image.atlas = AtlasHandler.GetSmallMonsterAtlas(Data.small_atlas_num);
		Image.spriteName = Data.image;
		Label.text = count > 1 ? "x" + count : string.Empty;
	}
}

/// <summary>
/// Essence (or another resource reward) kept in a backpack place: its icon and amount.
/// </summary>
public class BackPackEssence : MonoBehaviour
{
	public int count { get; set; }
	public LevelReward.RewardType EssenceType { get; set; }

	public void init()
	{
		LevelReward reward = new LevelReward(EssenceType, count);
		transform.Find("Image").GetComponent<UISprite>().spriteName = reward.GetSpriteByType();
		transform.Find("Label").GetComponent<UILabel>().text = count > 1 ? "x" + count : string.Empty;
	}
}

/// <summary>
/// A premium chest kept in a backpack place.
/// </summary>
public class PremiumChest : MonoBehaviour
{
	public PremiumChestData data { get; set; }

	public void init()
	{
		if (data == null) return;
		transform.Find("Image").GetComponent<UISprite>().spriteName = data.sprite;
	}
}
