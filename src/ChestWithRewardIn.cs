/// <summary>
/// Pairs a chest sprite atlas and name with the reward inside, all marked XmlIgnore. A non-numeric
/// rewardCount gives quantity 0, since TryParse overwrites the initial 1.
/// </summary>
public class ChestWithRewardIn {
	public ChestWithRewardIn() {
		
	}
	public ChestWithRewardIn(string SpriteAtlas, string spriteName, string rewardName, string rewardCount) {
		int qty = 1;
		int.TryParse(rewardCount, out qty);
		_rewardInData = new LevelReward(qty, rewardName);
		chestSpriteAtlas = SpriteAtlas;
		chestSpriteName = spriteName;
	}
	[System.Xml.Serialization.XmlIgnore]
	public string chestSpriteName {
		get;
		private set;
	}
	[System.Xml.Serialization.XmlIgnore]
	public string chestSpriteAtlas {
		get;
		private set;
	}
	[System.Xml.Serialization.XmlIgnore]
	public LevelReward _rewardInData {
		get;
		private set;
	}
}
