using UnityEngine;

/// <summary>
/// A backpack monster in a backpack place, with a label for the number of copies it stands for.
/// </summary>
public class ReserveMonster : BackpackMonster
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
	/// The backpack icons and, for more than one copy, their number.
	/// </summary>
	public void InitIcons(int count)
	{
		InitIcons();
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
		// a tap on the chest in the backpack asks to open (or destroy) it (PremiumChestUnlockWindow.Show)
		ButtonEventListener.AddFunctionToButton(gameObject, delegate { PremiumChestUnlockWindow.askForOpening(data); });
	}
}
