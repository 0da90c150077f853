using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The data rows the jobs read, checked through the start as a new player plays.
public class DataTests : IDisposable
{
	public void Dispose() { EngineHost.Reset(); }

	// A new player wins level 1-1-1 (the game then plays level 1-1-2 at once), takes the victory
	// window's OK and the windows after it (capturing all in the capture window), and is back on the
	// map; the completed levels, their gold and experience and level 1-1-2's healing potion (Items.xml row 1) are in
	// the profile that a second start reads.
	[Fact]
	public void FirstLevelIsWonAndItsRewardsSurviveARestart()
	{
		TestGame.StartOffline(0);
		int goldBefore = (int)UserDataStorage.Gold, potions = UserDataStorage.GetUpdatedItem(1).count;
		TestGame.RunUntil(() =>
		{
			if (BattlefieldWindow.IsInstantiatedAndShown() && FieldController.instance != null && !FieldController.LevelEnded && !FieldController.instance.movementModule.isMoving)
				BattlefieldWindow.AutoMoveForward();
			return LevelCompletedWindow.IsInstantiatedAndShown();
		}, 5000);
		Assert.Contains(MapLevelDataObscured.FirstLevel, UserDataStorage.dataobj.levels_completed);
		TestGame.Frames(300);

		TestGame.PressBackToMap();
		double gold = UserDataStorage.Gold, exp = UserDataStorage.Exp;
		Assert.True(gold >= goldBefore + 60);
		Assert.Equal(potions + 1, UserDataStorage.GetUpdatedItem(1).count);
		Assert.Contains(MapLevelDataObscured.SecondLevel, UserDataStorage.dataobj.levels_completed);
		// the level's music (faded in) is heard again after the settings switch it off and on
		TestGame.Press(TopPanel.instance, "TopLeft/MoreButton");
		TestGame.Frames(10);
		for (int i = 0; i < 2; i++)
		{
			TestGame.Press(MoreWindow.instance, "Settings/Music");
			TestGame.Frames(10);
		}
		Assert.True(UserDataStorage.Music);
		Assert.True(GameObject.Find("SOUND_music_wood").GetComponent<AudioSource>().volume > 0);
		TestGame.AssertNoExceptions();

		TestGame.StartOffline(0, Application.persistentDataPath);

		Assert.Equal(gold, UserDataStorage.Gold);
		Assert.Equal(exp, UserDataStorage.Exp);
		Assert.Equal(potions + 1, UserDataStorage.GetUpdatedItem(1).count);
		Assert.Contains(MapLevelDataObscured.FirstLevel, UserDataStorage.dataobj.levels_completed);
		Assert.Contains(MapLevelDataObscured.SecondLevel, UserDataStorage.dataobj.levels_completed);
		// a level lost past the hard-enemy level, the profile rolled back to its start: the loss and the eased
		// enemies are saved and survive a restart
		UserDataStorage.dataobj.levels_completed.Add(MapLevelDataObscured.HARD_ENEMY_STATS_LEVEL);
		UserDataStorage.SaveUserBeforeLevelStart();
		UserDataStorage.LostThisLevel = true;
		UserDataSaveModule.SaveBackuppedUserData();
		TestGame.StartOffline(0, Application.persistentDataPath);
		Assert.True(UserDataStorage.LostLastLevel);
		Assert.Equal(-Constants.EASY_ENEMY_STATS_MINUS, UserDataStorage.EnemiesStatsCoeff, 4);
		TestGame.AssertNoExceptions();
	}
}
