using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 6: configs read through their helpers, patch overlays and a missing config.
public class ConfigTests
{
	[Fact]
	public void NewPlayerGetsStartArmyFromPlayerData()
	{
		TestGame.StartOffline();

		Assert.Equal(new[] { 1, 2, 3 }, UserDataStorage.GetCurrentArmy().Select(m => m.monster_id).OrderBy(id => id));
		Assert.Equal(1, PlayerDataHelper.WarlordId);
	}

	[Fact]
	public void LevelTilesReadThroughNewLevelDataHelper()
	{
		TestGame.StartOffline();

		LevelData level = NewLevelDataHelper.GetLevelData(MapLevelDataObscured.FirstLevel);

		Assert.Equal(5, level.Rows.Count);
		Assert.Equal(4, level.Rows[2].tiles[2].MonsterId);
		Assert.Equal(4, level.Rows[1].tiles[3].MonsterId);
		Assert.Equal(5, level.Rows[2].tiles[4].MonsterId);
	}

	[Fact]
	public void PatchInPersistentDataOverlaysConfigRows()
	{
		TestGame.InitEngine();
		string folder = Path.Combine(Application.persistentDataPath, "XML");
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "Bank_Items_patch_a.xml"),
			"<Table>" + Row(2, 999) + Row(9, 5) + "</Table>");

		new BankDataHelper(true);

		Assert.Equal(999, BankDataHelper.GetBankItemById(2).count);
		Assert.Equal(5, BankDataHelper.GetBankItemById(9).count);
		Assert.Equal(100, BankDataHelper.GetBankItemById(1).count);
	}

	static string Row(int id, int count)
	{
		return "<Row><id>" + id + "</id><position>" + id + "</position><name>gems_" + id + "</name><type>gems</type><count>" + count +
			"</count><lucky_gem_multiplier>1</lucky_gem_multiplier><price>1</price><time>0</time><ok_price>0</ok_price><days>0</days>" +
			"<prev_lot_lock>-1</prev_lot_lock><upgrade_to_lot>-1</upgrade_to_lot></Row>";
	}

	[Fact]
	public void MissingConfigThrowsNamingIt()
	{
		TestGame.StartOffline();

		FileNotFoundException e = Assert.Throws<FileNotFoundException>(
			() => NewLevelDataHelper.GetLevelData(new MapLevelDataObscured("Level_1_9_1", "Sector")));
		Assert.Contains("Sector_1_Level_9", e.Message);
	}
}
