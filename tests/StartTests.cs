using Xunit;

public class StartTests
{
	// The start as host/ does it: configs, a new profile, then what a new player gets first. The intro is
	// art only (its steps are in the missing prefab), so the start goes on to the first level.
	[Fact]
	public void OfflineStartLoadsConfigsMakesANewProfileAndStartsTheFirstLevel()
	{
		TestGame.StartOffline();
		TestGame.RunUntil(() => UserDataStorage.currentLevel != null);

		Assert.True(UserDataStorage.All_ConfigsXmlLoaded);
		Assert.Empty(UserDataStorage.dataobj.levels_completed);
		Assert.Equal(3, UserDataStorage.GetCurrentArmy().Count);
		Assert.True(UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel);
	}
}
