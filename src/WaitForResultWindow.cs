/*
 * Shows a waiting screen while a PvP opponent is fetched, then starts the battle once the opponent
 * arrives. Each show method sets the label from a WaitType key, opens the window and sends a
 * request through JalviRo; most also raise a static flag naming what is awaited.
 * PvPPlayerRecievedHandler clears those flags and closes the window on a null player. Otherwise it
 * fades into LoadPvPBattlefield, which spends rage, saves the user and opens the battle.
 */
using UnityEngine;

public class WaitForResultWindow : WindowScriptCore<WaitForResultWindow>
{
	/// <summary>
	/// Values start at 1, so the three members are 1, 2 and 3.
	/// </summary>
	public enum WaitType {
		WAIT_FOR_OPPONENTS = 1,
		WAIT_FOR_MATCH_LOG,
		WAIT_FOR_REVENGE_ATTACK
	}

	/// <summary>
	/// Hide and PvPPlayerRecievedHandler clear the three waiting flags; both leave BackToMatchLog
	/// as it is.
	/// </summary>
	public static bool WaitingForRevengeOpponent = false;
	public static bool WaitingForGuildMemberOpponent = false;
	public static bool BackToMatchLog = false;

	public static bool WaitingPvPPlayerByAccountId = false;

	UILabel loading_TF
	{
		get
		{
			if(_loading_TF == null)
			{
				_loading_TF = transform.Find("Bottom/Loading_TF").GetComponent<UILabel>();
			}
			return _loading_TF;
		}
	}
	UILabel _loading_TF;

	public override void Show()
	{
		base.Show();
	}

	public override void Hide()
	{
		WaitingPvPPlayerByAccountId = false;
		WaitingForRevengeOpponent = false;
		WaitingForGuildMemberOpponent = false;
		base.Hide();
	}

	public static void ShowWaitForResultWindow(WaitType w_type)
	{
		instance.loading_TF.text = Localization.instance.Get(GetLoadingTF_Key(w_type));
		WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
	}

	public static void ShowWaitForResultWindow(string opponent_id)
	{
		WaitingPvPPlayerByAccountId = true;
		WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
		instance.loading_TF.text = Localization.instance.Get(GetLoadingTF_Key(WaitType.WAIT_FOR_REVENGE_ATTACK));
		JalviRo.GetPvPPlayerByAccountId(opponent_id);
	}

	public static void ShowWaitForResultWindow(PVPMatch revenge_match, bool from_match_log = false)
	{
		WaitingForRevengeOpponent = true;
		instance.loading_TF.text = Localization.instance.Get(GetLoadingTF_Key(WaitType.WAIT_FOR_REVENGE_ATTACK));
		WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
		JalviRo.ShowRevengePreviewForPlayer(revenge_match);
		if (from_match_log == true) {
			BackToMatchLog = true;
		}
	}

	public static void ShowWaitForAttackGuildMember(string player_id, int guild_war_id)
	{
		WaitingForGuildMemberOpponent = true;
		instance.loading_TF.text = Localization.instance.Get(GetLoadingTF_Key(WaitType.WAIT_FOR_REVENGE_ATTACK));
		WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
		JalviRo.AttackGuildMember(player_id, guild_war_id);
	}

	public static void ShowWaitForTrainingGuildMember(string player_id)
	{
		instance.loading_TF.text = Localization.instance.Get(GetLoadingTF_Key(WaitType.WAIT_FOR_REVENGE_ATTACK));
		WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
		JalviRo.AttackTrainGuildMember(player_id);
	}

	public static void PvPPlayerRecievedHandler(PVPPlayer pvp_player, bool from_match_log = false)
	{
		WaitingPvPPlayerByAccountId = false;
		WaitingForRevengeOpponent = false;
		WaitingForGuildMemberOpponent = false;

		// A null player means no opponent came back, so the window just closes.
		if (pvp_player == null)
		{
			WindowManager.HideWindow(NAME);
		}
		else
		{
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(()=>
			                                                         {
				instance.LoadPvPBattlefield(pvp_player);
			},1.0f);
		}
		if (from_match_log == true) {
			BackToMatchLog = true;
		}
	}

	void LoadPvPBattlefield(PVPPlayer opponent)
	{
		// Fights that are not revenge fights reset the stored generated opponent.
		if(JalviRo.IsRevenge == false)
		{
			MatchLogWindow.ResetLastGeneratedOpponent();
		}

		// One rage point is spent unless this is a free guild match or free PvP. The decrement
		// comes before the save, so the saved user includes the spent point.
		if (!JalviRo.AllGuildInfo.InFreeGuildMatch() && !JalviRo.IsFreePvP())
		{
			UserDataStorage.Rage--;
		}

		UserDataStorage.SaveUserBeforeLevelStart();

		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.PVP_FIGHT_PRESSED);

		// Server calls are skipped in guild matches and when USE_SERVER is off; the battle window
		// still opens in every case.
		if (GameSettings.USE_SERVER && !JalviRo.AllGuildInfo.InGuildMatch())
		{
			if(JalviRo.IsRevenge)
			{
				QuestHandler.GetSignal(QuestHandler.QuestSignal.RevengePlayed, null, 1);
				JalviRo.RevengePlayer();
			}
			else
			{
				JalviRo.AttackPvpEnemy(opponent);
			}
		}
		
		TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.MULTIPLAYER;

		BattlefieldWindow.ShowBattleWindow(opponent);
	}

	public static void HideWaitForResultWindow()
	{
		WindowManager.HideWindow(NAME);
	}

	/// <summary>
	/// Any value outside the three members returns an empty key.
	/// </summary>
	static string GetLoadingTF_Key(WaitType w_type)
	{
		string loading_text = string.Empty;
		switch(w_type)
		{
		case WaitType.WAIT_FOR_OPPONENTS:
			loading_text = "#wait_for_opponents";
			break;
			
		case WaitType.WAIT_FOR_MATCH_LOG:
			loading_text = "#wait_for_match_log";
			break;
			
		case WaitType.WAIT_FOR_REVENGE_ATTACK:
			loading_text = "#wait_for_revenge_attack";
			break;
		}
		return loading_text;
	}
}
