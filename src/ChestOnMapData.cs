/// <summary>
/// Holds one chest shown on the map: its display name, sprite type, effect string and a LevelReward
/// that is always flagged elite. It is built either from given values or from the first five
/// columns of a data row. Clone passes the same LevelReward reference into the value constructor,
/// so the copy shares its reward object.
/// </summary>
public class ChestOnMapData {
	public ChestOnMapData(string name, LevelReward rew, string img, string effect) {
		fullName = name;
		imgType = img;
		showEffect = effect;
		_data = rew;
		_data.is_elite = true;
	}
	public ChestOnMapData(MyDataRow row) {
		string string_id = "gold";
		int qty = 100;
		for (int i = 0; i < 5; i++) {
			string columnname = row.Columns[i];
			string item = row.ItemArray[i] != null ? row.ItemArray[i].ToString() : "no attribute";
			int qtyy = -1;
			// If item is not an integer, TryParse leaves qtyy at 0, so a non-numeric reward_qty
			// gives quantity 0. A row with no reward_qty column keeps 100.
			int.TryParse(item, out qtyy);
			switch (columnname) {
			case "name":
				fullName = item;
				break;
			case "reward_name":
				string_id = item;
				break;
			case "reward_qty":
				qty = qtyy;
				break;
			case "sprite_type":
				if (item == null) {
					item = string.Empty;
				}
				imgType = item;
				break;
			case "chestStars":
				if (item == null) {
					item = string.Empty;
				}
				showEffect = item;
				break;
			default:
				break;
			}
		}
		_data = new LevelReward(qty, string_id);
		_data.is_elite = true;
	}
	public string fullName {
		get;
		private set;
	}
	public string imgType {
		get;
		private set;
	}
	public string showEffect {
		get;
		private set;
	}
	public LevelReward _data {
		get;
		private set;
	}
	public ChestOnMapData Clone {
		get {
			ChestOnMapData clone = new ChestOnMapData(this.fullName, this._data, this.imgType, this.showEffect);
			return clone;
		}
	}
}
