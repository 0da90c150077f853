using Xunit;

public class StartTests
{
	// The start as host/ does it: configs, a new profile, then the first window of a new player. The
	// intro is art only (its steps are in the missing prefab), so the start goes on to the first level.
	[Fact]
	public void OfflineStartLoadsConfigsMakesANewProfileAndShowsTheFirstLevel()
	{
		TestGame.StartOffline();
		TestGame.RunUntil(() => WindowScriptCore<BattlefieldWindow>.IsInstantiatedAndShown());

		Assert.True(UserDataStorage.All_ConfigsXmlLoaded);
		Assert.Empty(UserDataStorage.dataobj.levels_completed);
		Assert.Equal(3, UserDataStorage.GetCurrentArmy().Count);
		Assert.True(UserDataStorage.currentLevel.mapLevel == MapLevelDataObscured.FirstLevel);
	}
}
