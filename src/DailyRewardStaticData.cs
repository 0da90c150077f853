/// <summary>
/// The reward of one day of the daily reward calendar, with the atlas (1 or 2) of its picture.
/// </summary>
public class DailyRewardStaticData
{
	public int day;
	public LevelReward reward;
	public int atlasNum = 1;
	public string image = string.Empty;

	public int GetAtlasNum() { return atlasNum; }

	public string GetImageSprite()
	{
		return image != string.Empty ? image : reward.GetInterfaceSpriteByType();
	}

	public override string ToString()
	{
		return "day " + day + ": " + reward.quantity + " " + reward.Type;
	}
}

/// <summary>
/// A bought daily ticket (a bank item paid once and given out over days): its product, the
/// purchase and the days left.
/// </summary>
[System.Serializable]
public class DailyTicketXml
{
	public string product_id;
	public string transaction_id;
	public int tickets_left;
	public bool active;
}
