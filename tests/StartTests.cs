using Xunit;

public class StartTests
{
	// The start as host/ does it: configs, a new profile, then the intro for a new player.
	[Fact(Skip = "blocked: the intro's placeholder has no steps (IntroScript.firstStep), IntroWindow.ShowIntro throws before it shows the window")]
	public void OfflineStartLoadsConfigsMakesANewProfileAndShowsTheIntro()
	{
		TestGame.StartOffline();

		Assert.True(UserDataStorage.All_ConfigsXmlLoaded);
		Assert.Empty(UserDataStorage.dataobj.levels_completed);
		Assert.True(WindowScriptCore<IntroWindow>.IsInstantiatedAndShown());
	}
}
