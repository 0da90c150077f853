using Xunit;

public class StartTests
{
	// The start as host/ does it: configs, a new profile, then what a new player gets first: the intro
	// plays to its end and the first level follows, found on the map's first location (the map is laid
	// out at the start).
	[Fact]
	public void OfflineStartLoadsConfigsMakesANewProfileAndStartsTheFirstLevel()
	{
		TestGame.StartOffline();
		TestGame.RunUntil(() => BattlefieldWindow.IsInstantiatedAndShown());

		Assert.True(UserDataStorage.All_ConfigsXmlLoaded);
		Assert.Empty(UserDataStorage.dataobj.levels_completed);
		Assert.Equal(3, UserDataStorage.GetCurrentArmy().Count);
		Assert.True(UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel);
		TestGame.RunUntil(() => UserDataStorage.currentLocation != null, 600);
		Assert.Same(MapManager.instance._Sectors[0].getLocationById(1).Data, UserDataStorage.currentLocation);
		TestGame.Frames(60);
		TestGame.AssertNoExceptions();
	}
}
