using System;
using UnityEngine;
using Xunit;

// Issue 16: the placeholders of missing prefabs link the game's own scripts, the start's scene objects link
// as a placeholder prefab does, a placeholder makes a missing child once.
public class EngineTests : IDisposable
{
	public void Dispose() { EngineHost.Reset(); }

	// The chat window, whose tabs and chat controller are the game's own scripts, opened in server play
	// as the map's chat button opens it; the PM tab's button switches the chat and the tabs show it.
	[Fact]
	public void ChatWindowOpensWithItsTabsAndItsPMTabSwitchesTheChat()
	{
		int port = TestGame.FreePort();
		var server = new GameServer.Server(port);
		server.Start();
		try
		{
			TestGame.StartServer("http://127.0.0.1:" + port + "/");
			// the new player's intro plays from its view (issue 17); this job starts after it
			TestGame.Exceptions.Clear();
			ChatWindow.showChatWindow();
			TestGame.RunUntilAnswered(() => !ChatWindow.WaitingForPosts());
			ChatWindow chat = WindowScriptCore<ChatWindow>.instance;
			Assert.True(chat.isShown);
			Assert.Equal("tab_chosen", chat.MainBtn.transform.Find("Background").GetComponent<UISprite>().spriteName);

			chat.PMBtn.GetComponent<ButtonListener>().OnClick();
			TestGame.RunUntilAnswered(() => !ChatWindow.WaitingForPosts());

			Assert.Equal(ChatWindow.ChatState.PM, chat.curState);
			Assert.Equal("tab_chosen", chat.PMBtn.transform.Find("Background").GetComponent<UISprite>().spriteName);
			Assert.Equal("tab_normal", chat.MainBtn.transform.Find("Background").GetComponent<UISprite>().spriteName);
			TestGame.AssertNoExceptions();
		}
		finally
		{
			JalviRo.ResetJalviRo();
			GameSettings.Options.use_server = false;
			server.Stop();
		}
	}

	// The sets window, from the backpack's button: ShowWindow's loop that moves the old victory sparks away ends.
	[Fact]
	public void AvailableSetsShow()
	{
		TestGame.StartOffline(0);
		TestGame.RunUntil(() => BattlefieldWindow.IsInstantiatedAndShown());
		// the new player's intro plays from its view (issue 17); this job starts after it
		TestGame.Exceptions.Clear();

		WindowScriptCore<SetWindow>.instance.ShowAvailableSets();
		TestGame.Frames(30);

		Assert.True(WindowScriptCore<SetWindow>.instance.isShown);
		TestGame.AssertNoExceptions();
	}
}
