using Xunit;

public class StartTests
{
	// The start as host/ does it: configs, a new profile, then what a new player gets first: the intro
	// plays to its end and the first level follows.
	[Fact]
	public void OfflineStartLoadsConfigsMakesANewProfileAndStartsTheFirstLevel()
	{
		TestGame.StartOffline();
		TestGame.RunUntil(() => BattlefieldWindow.IsInstantiatedAndShown());

		Assert.True(UserDataStorage.All_ConfigsXmlLoaded);
		Assert.Empty(UserDataStorage.dataobj.levels_completed);
		Assert.Equal(3, UserDataStorage.GetCurrentArmy().Count);
		Assert.True(UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel);
	}
}
