/*
 * Reads shipped configs through their static helpers and checks the values they expose, either
 * after a full offline start or with only the engine up. Overlays are written before the helper
 * that reads them is built: patch files and edited copies go into persistentDataPath/XML, and
 * server-updated configs are stored through XmlHelpersInitializer.SaveUpdatedConfig. Constructing
 * a helper with true is what makes its static lookups reflect those files. The last test checks
 * the error raised when a level's file does not exist.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Configs read through their helpers, patch overlays and a missing config.
public class ConfigTests
{
	[Fact]
	public void NewPlayerGetsStartArmyFromPlayerData()
	{
		TestGame.StartOffline();

		// The army is sorted by monster_id so that the string is stable; ArmyPlace prints as a
		// Unity vector with one decimal, e.g. (0.0, 2.0).
		Assert.Equal("1:(0.0, 2.0) 2:(0.0, 1.0) 3:(-1.0, 2.0)", string.Join(" ",
			UserDataStorage.GetCurrentArmy().OrderBy(m => m.monster_id).Select(m => m.monster_id + ":" + m.ArmyPlace)));
		Assert.Equal(1, PlayerDataHelper.WarlordId);
	}

	[Fact]
	public void TextsReadThroughLocalizationHelperAndMissingKeyShowsItself()
	{
		TestGame.StartOffline();

		Assert.Equal("Knight", Localization.instance.Get("#monster_1_name"));
		Assert.Equal("Wolf", Localization.instance.Get("#monster_2_name"));
		// A key with no text comes back as the key itself, so a missing text shows up on screen
		// rather than failing.
		Assert.Equal("#no_such_text", Localization.instance.Get("#no_such_text"));
	}

	[Fact]
	public void LevelTilesReadThroughNewLevelDataHelper()
	{
		TestGame.StartOffline();

		LevelData level = NewLevelDataHelper.GetLevelData(MapLevelDataObscured.FirstLevel);

		// Rows and tiles are zero-based: row 2 holds monsters 4 and 5 at tiles 1 and 3, and the
		// last row's first tile declares the end.
		Assert.Equal(5, level.Rows.Count);
		Assert.Equal(4, level.Rows[2].tiles[1].MonsterId);
		Assert.Equal(5, level.Rows[2].tiles[3].MonsterId);
		Assert.True(level.Rows[4].tiles[0].EndDeclared);
	}

	[Fact]
	public void LevelSettingsWithWholeNumbersAndTimesAreRead()
	{
		TestGame.InitEngine();
		string level = File.ReadAllText(Path.Combine(TestGame.Repo, "Resources", "XML", "Sector_1_Level_1.xml"));
		// The copy swaps the recipe_allowed row for catch_chance 0 and adds a time_modulation row
		// of 2:30 before level_id 2; starting offline on persistentDataPath makes that copy the
		// one that is read.
		File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "XML")).FullName, "Sector_1_Level_1.xml"),
			level.Replace("<name>recipe_allowed</name><value>0</value>", "<name>catch_chance</name><value>0</value>")
				.Replace("<Row><name>level_id</name><value>2</value>", "<Row><name>time_modulation</name><value>2:30</value></Row><Row><name>level_id</name><value>2</value>"));
		TestGame.StartOffline(30, Application.persistentDataPath);

		LevelData first = NewLevelDataHelper.GetLevelData(MapLevelDataObscured.FirstLevel);

		Assert.Equal(0f, first.catch_coef);
		// The text 2:30 is read as hours and minutes, 2 h 30 min, and catch_chance's whole number
		// 0 as the float 0.
		Assert.Equal(new System.TimeSpan(2, 30, 0), first.completeTimeModulation);
	}

	[Fact]
	public void PatchInPersistentDataOverlaysConfigRows()
	{
		TestGame.InitEngine();
		string folder = Path.Combine(Application.persistentDataPath, "XML");
		Directory.CreateDirectory(folder);
		// The file's line at index 2 is the row with id 2, and its count is changed from 550 to
		// 999.
		string row2 = File.ReadAllLines(Path.Combine(TestGame.Repo, "Resources", "XML", "Bank_Items.xml"))[2].Replace("<count>550<", "<count>999<");
		// Patch a gives id 2 a count of 999 and adds the same row as id 9; patch b gives id 2 a
		// count of 1.
		File.WriteAllText(Path.Combine(folder, "Bank_Items_patch_a.xml"), "<Table>" + row2 + row2.Replace("<id>2<", "<id>9<") + "</Table>");
		File.WriteAllText(Path.Combine(folder, "Bank_Items_patch_b.xml"), "<Table>" + row2.Replace("<count>999<", "<count>1<") + "</Table>");

		// The instance is discarded; the constructor loads the rows into the static lookups used
		// below.
		new BankDataHelper(true);

		// The asserts expect a's 999 for id 2, not b's 1, the added id 9 to be present, and the
		// unpatched id 1 to keep its shipped 100.
		Assert.Equal(999, BankDataHelper.GetBankItemById(2).count);
		Assert.Equal(999, BankDataHelper.GetBankItemById(9).count);
		Assert.Equal(100, BankDataHelper.GetBankItemById(1).count);
	}

	[Fact]
	public void ServerUpdatedConfigIsReadUntilRemoved()
	{
		TestGame.InitEngine();
		// A server config arrives as a name and gzip-compressed text; here it is a PlayerData
		// table whose warlord is monster 7.
		XmlHelpersInitializer.SaveUpdatedConfig(new JalviRo.ConfigData { Name = "PlayerData", Data = Ionic.Zlib.GZipStream.CompressString(
			"<Table><Row><monster_id>7</monster_id><coords_x>0</coords_x><coords_y>0</coords_y><army>0</army><warlord>1</warlord></Row></Table>") });
		new PlayerDataHelper(true);
		Assert.Equal(7, PlayerDataHelper.StartArmies[0].warlordId);

		// This text as a config's data drops the stored copy, so the helper falls back to the
		// shipped file, whose warlord is 1.
		XmlHelpersInitializer.SaveUpdatedConfig(new JalviRo.ConfigData { Name = "PlayerData", Data = Ionic.Zlib.GZipStream.CompressString("remove_this_config") });
		new PlayerDataHelper(true);
		Assert.Equal(1, PlayerDataHelper.StartArmies[0].warlordId);

		// a blank row in the invite rewards is passed over, the first-invite monster still read
		XmlHelpersInitializer.SaveUpdatedConfig(new JalviRo.ConfigData { Name = "InviteRewardMonsters", Data = Ionic.Zlib.GZipStream.CompressString(
			"<Table><Row><id>1</id><invite_num>-1</invite_num><reward_monster_id>3</reward_monster_id></Row><Row><id> </id></Row></Table>") });
		// The row whose id is blank is skipped, and the lookup by invite_num -1 still finds
		// monster 3.
		new InviteRewardMonstersHelper(true);
		Assert.Equal(3, InviteRewardMonstersHelper.RewardMonsters.Find(x => x.invite_num == -1).reward_monster_id);

		// a device writing 0,5 still reads the config's 12.5% as 0.125
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// Under fr-FR the decimal separator is a comma, so every parse below must not depend on
		// the current culture to read 12.5 or 1.5.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
		XmlHelpersInitializer.SaveUpdatedConfig(new JalviRo.ConfigData { Name = "Items", Data = Ionic.Zlib.GZipStream.CompressString(
			"<Table><Row><id>1</id><type>heal</type><target>friends</target><value>12.5%</value><parameter>health</parameter><price>10</price></Row></Table>") });
		new ItemsDataHelper(true);
		// A percentage is divided by 100: 12.5% becomes 0.125.
		float skillValue = new SkillData().ValueToFloat("12.5%");
		string bankRow = File.ReadAllLines(Path.Combine(TestGame.Repo, "Resources", "XML", "Bank_Items.xml"))[1].Replace("<time>0<", "<time>90.5<");
		XmlHelpersInitializer.SaveUpdatedConfig(new JalviRo.ConfigData { Name = "Bank_Items", Data = Ionic.Zlib.GZipStream.CompressString("<Table>" + bankRow + "</Table>") });
		new BankDataHelper(true);
		string summonRow = File.ReadAllLines(Path.Combine(TestGame.Repo, "Resources", "XML", "Summon_Items.xml"))[1].Replace("<cover_multiplier>1<", "<cover_multiplier>1.5<");
		XmlHelpersInitializer.SaveUpdatedConfig(new JalviRo.ConfigData { Name = "Summon_Items", Data = Ionic.Zlib.GZipStream.CompressString("<Table>" + summonRow + "</Table>") });
		new SummonDataHelper(true);
		XmlHelpersInitializer.SaveUpdatedConfig(new JalviRo.ConfigData { Name = "Strenght", Data = Ionic.Zlib.GZipStream.CompressString(
			"<Table><Row><min_strenght>0</min_strenght><max_strenght>1000</max_strenght><modif_coeficent>1.5</modif_coeficent></Row></Table>") });
		new StrenghtDataHelper(true);
		// A max strength of 10 falls in the single 0 to 1000 row, so the coefficient is that row's
		// 1.5.
		float strengthCoef = StrenghtDataHelper.CurrentCoefByMaxStrenght(10);
		// The culture is restored before any assert runs, so a failing assert does not leave fr-FR
		// set.
		System.Globalization.CultureInfo.CurrentCulture = culture;
		Assert.Equal(0.125f, ItemsDataHelper.GetItemDataById(1).getClearVal());
		Assert.Equal(0.125f, skillValue);
		Assert.Equal(90.5f, BankDataHelper.GetBankItemById(1).time);
		Assert.Equal(1.5f, SummonDataHelper.GetSummonDataByID(1).coverMultiplier);
		Assert.Equal(1.5f, strengthCoef);
	}

	[Fact]
	public void MissingConfigThrowsNamingIt()
	{
		TestGame.StartOffline();

		// Level_1_9_1 in Sector maps to the file Sector_1_Level_9, which is missing; the
		// exception's message names that file.
		FileNotFoundException e = Assert.Throws<FileNotFoundException>(
			() => NewLevelDataHelper.GetLevelData(new MapLevelDataObscured("Level_1_9_1", "Sector")));
		Assert.Contains("Sector_1_Level_9", e.Message);
	}
}
