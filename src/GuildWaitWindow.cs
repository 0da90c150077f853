/*
 * Shows a wait window while a guild request is pending. Each static Show… method sets its own
 * static waiting flag and opens the window, and the matching Recieve… method clears that flag,
 * hides the window and, on success, refreshes the guild windows or shows a popup. The flags are
 * static, so they are shared by every caller and hold whether or not an instance exists. Hide
 * clears all seven flags at once.
 */
using UnityEngine;


public class GuildWaitWindow : WindowScriptCore<GuildWaitWindow>
{
	public UILabel Title_TF;
	public UILabel Descr_TF;
	
	/// <summary>
	/// True from ShowWaitForCreateGuild until RecieveCreateGuildResult or Hide clears it.
	/// </summary>
	public static bool WaitingForCreateGuild=false;
	public static void ShowWaitForCreateGuild()
	{
		WaitingForCreateGuild = true;
		
		WindowManager.ShowWindow(GuildWaitWindow.NAME);
	}
	public static void RecieveCreateGuildResult(bool created)
	{
		WaitingForCreateGuild = false;
		
		WindowManager.HideWindow(GuildWaitWindow.NAME);
		
		if (created == true)
		{
			string title = Localization.instance.Get("#guild_popup_guild_created_title");
			string body = Localization.instance.Get("#guild_popup_guild_created_descr");
			
			// The edit window is hidden only when it has been created and is visible.
			if (GuildEditWindow.IsInstantiatedAndShown())
				WindowManager.HideWindow(GuildEditWindow.NAME);
			
			GuildWindow.instance.UpdateWindowState();
			
			// The popup shows the player's guild as read after UpdateWindowState has run.
			GuildPopupWindow.instance.ShowGuildMessage(title, body, JalviRo.AllGuildInfo.GetPlayerGuild());
		}
		else
		{
		}
	}
	
	public static bool WaitingFoEnterGuild=false;
	public static void ShowWaitForEnterGuild()
	{
		WaitingFoEnterGuild = true;
		
		WindowManager.ShowWindow(GuildWaitWindow.NAME);
	}
	public static void RecieveEnterGuildResult(bool entered)
	{
		WaitingFoEnterGuild = false;
		
		WindowManager.HideWindow(GuildWaitWindow.NAME);
		
		if (entered == true)
		{
			string title = Localization.instance.Get("#guild_popup_guild_entered_title");
			string body = Localization.instance.Get("#guild_popup_guild_entered_descr");

			if (GuildEditWindow.IsInstantiatedAndShown())
				WindowManager.HideWindow(GuildEditWindow.NAME);
			
			GuildWindow.instance.UpdateWindowState();
			
			GuildPopupWindow.instance.ShowGuildMessage(title, body, JalviRo.AllGuildInfo.GetPlayerGuild());
		}
		else
		{
			// A failed enter is reported to GuildWindow, whereas a failed create, leave or rank
			// change does nothing beyond hiding the wait window.
			GuildWindow.instance.RecieveFailedRequest();
		}
	}
	
	public static bool WaitingForLeaveGuild=false;
	public static void ShowWaitForLeaveGuild()
	{
		WaitingForLeaveGuild = true;
		
		WindowManager.ShowWindow(GuildWaitWindow.NAME);
	}
	public static void RecieveLeaveGuildResult(bool leaved)
	{
		WaitingForLeaveGuild = false;
		
		WindowManager.HideWindow(GuildWaitWindow.NAME);
		
		if (leaved == true)
		{
			GuildWindow.instance.UpdateWindowState();
		}
		else
		{
			
		}
	}
		
	public static bool WaitingForDropGuild=false;
	public static void ShowWaitForDropGuild()
	{
		WaitingForDropGuild = true;
		
		WindowManager.ShowWindow(GuildWaitWindow.NAME);
	}
	public static void RecieveDropGuildResult(bool droped)
	{
		WaitingForDropGuild = false;
		
		WindowManager.HideWindow(GuildWaitWindow.NAME);
		
		if (droped == true)
		{
			// On success the edit window is hidden without the visibility check used elsewhere,
			// and GuildWindow is reopened with false.
			WindowManager.HideWindow(GuildEditWindow.NAME);
			GuildWindow.ShowGuildWindow(false);
		}
		else
		{	
			// On failure the edit window is shown again so the user returns to editing.
			GuildEditWindow.ShowGuildEditWindow();
		}
	}
	
	public static bool WaitingForChangeGuildPlayerRank=false;
	public static void ShowWaitForChangeGuildPlayerRank()
	{
		WaitingForChangeGuildPlayerRank = true;
		
		WindowManager.ShowWindow(GuildWaitWindow.NAME);
	}
	public static void RecieveChangeGuildPlayerRankResult(bool changed)
	{
		WaitingForChangeGuildPlayerRank = false;
		
		WindowManager.HideWindow(GuildWaitWindow.NAME);
		
		if (changed == true)
		{
			GuildWindow.instance.UpdateWindowState();
		}
		else
		{
		}
	}
	
	public static bool WaitingForUpdateGuild=false;
	public static void ShowWaitingForUpdateGuild()
	{
		WaitingForUpdateGuild = true;
		
		WindowManager.ShowWindow(GuildWaitWindow.NAME);
		
		// Unlike the other Show methods, this one starts the request itself, after the window is
		// opened.
		JalviRo.AllGuildInfo.OnUpdateGuild();
	}
	
	public static void RecieveGuildUpdated()
	{
		WaitingForUpdateGuild = false;
		WindowManager.HideWindow(GuildWaitWindow.NAME);
		
		if (GuildEditWindow.IsInstantiatedAndShown())
			WindowManager.HideWindow(GuildEditWindow.NAME);
		
		GuildWindow.instance.RecieveUpdatedGuild();
		
		// The map window also receives the updated guilds.
		MapWindow.instance.RecieveGuilds();
	}
	
	public static bool WaitingChangeMembers=false;
	public static void ShowWaitForChangeMembers()
	{
		WaitingChangeMembers = true;
		
		WindowManager.ShowWindow(GuildWaitWindow.NAME);
	}
	public static void RecieveChangedMembers()
	{
		WaitingChangeMembers = false;
		
		// Here the member change is delivered before the wait window hides, and only when
		// GuildWindow is visible.
		if (GuildWindow.IsInstantiatedAndShown())
			GuildWindow.instance.RecieveMemberChanged();
		
		WindowManager.HideWindow(GuildWaitWindow.NAME);
	}
	
	public override void Show()
	{
		base.Show();
	}
	public override void Hide()
	{
		// Every flag is reset, whichever request was pending.
		WaitingForCreateGuild = false;
		WaitingFoEnterGuild = false;
		WaitingForLeaveGuild = false;
		WaitingForDropGuild = false;
		WaitingForChangeGuildPlayerRank=false;
		WaitingForUpdateGuild = false;
		WaitingChangeMembers=false;
		
		base.Hide();
	}
}
