/*
 * Shows a guild boss raid rating list for either the active raid or the last completed one.
 * ShowBossRaidRatingWindow stores the state and opens the window. After a short delay it sizes the
 * rows and sends a rating request, and the reply arrives through RecieveRaitingList, which fills
 * the element controller. While the state is ACTIVE_RAID, Show starts a self-restarting coroutine
 * that rewrites the time-left label every 0.3 seconds, and Hide stops it. The static border and
 * position helpers give other layout code the window's anchor positions.
 */
using System;
using static Common;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BossRaidRatingWindow : WindowScriptCore<BossRaidRatingWindow>
{
	/// <summary>
	/// Delay between two rewrites of the time-left label in UpdateTimeText.
	/// </summary>
	private const float UPDATE_TIME_INTERVAL = 0.3f;//sec
	public BossRaidRatingElementController ElementsController;
	public UIAnchor LeftElementBorder;
	public UIAnchor RightElementBorder;
	public UILabel Title_TF;
	public UILabel Refresh_TF;
	public UILabel CenterText_TF;
	
	public TabButton CloseButton;
	public UISprite Top_BG;
	
	private State _State;
	public enum State
	{
		ACTIVE_RAID,
		COMPLETED_RAID
	}
	
	/// <summary>
	/// Set true when a rating request is sent and cleared when the list arrives. It stays true if
	/// ShowRatingType returns early because no raid was found.
	/// </summary>
	public static bool WaitingForRatingsListToRecieve = false;
	
	#region MonoBehaviour
	void Start()
	{
		ButtonEventListener.AddFunctionToButton(CloseButton.gameObject, onCloseButtonClick);
	}
	
	/// <summary>
	/// The coroutine restarts itself by name instead of looping, so StopCoroutine("UpdateTimeText")
	/// in Show and Hide can end the chain. Unity only stops coroutines by string when they were
	/// started by string.
	/// </summary>
	IEnumerator UpdateTimeText()
	{
		yield return new WaitForSeconds(UPDATE_TIME_INTERVAL);
		UpdateDescriptionText();
		StartCoroutine("UpdateTimeText");
	}
	#endregion

	public static void ShowBossRaidRatingWindow(State state)
	{	
		// The state is stored before ShowWindow because Show reads _State to decide whether the
		// countdown coroutine runs.
		instance._State = state;
		
		WindowManager.ShowWindow(NAME);
		Common.VoidDelegate callAfterInit=		
		delegate
		{		
			instance.InitAfterShow();
		};
		
		// Sizing and the rating request run 0.1 seconds later, after the window is shown, because
		// ResizeElements reads the anchors' world positions.
		Initializer.WaitForProcedure(0.1f,callAfterInit);				
	}
	
	void InitAfterShow()
	{					
		ResizeElements ();
		instance.ShowRatingType();		
	}
		
	void ResizeElements()
	{			
		// Row width is the horizontal distance between the two anchors. Abs keeps it positive
		// whichever anchor is further right.
		float width = Mathf.Abs (RightElementBorder.transform.position.x - LeftElementBorder.transform.position.x);
		ElementsController.SetElementWidth (width);
	}
	
	public static Vector3 GetRightBorderPosition()
	{
		return instance.RightElementBorder.transform.position;		
	}
	
	public static Vector3 GetLeftBorderPosition()
	{
		return instance.LeftElementBorder.transform.position;
	}
	
	public static Vector3 TopBorderPos()
	{
		return instance.Top_BG.transform.position;
	}
	
	public static Vector3 TopPosUnderText()
	{
		Vector3 textPos = instance.Refresh_TF.transform.position;	
		// Example: a label at y 1.0 with world height 0.2 gives a point at y 0.8, with the same x
		// and z.
		float textHeight = NGUIMath.CalculateAbsoluteWidgetBounds(instance.Refresh_TF.transform).size.y;
		Vector3 topPos = textPos + new Vector3 (0.0f, -textHeight, 0.0f);
		return topPos;
	}
	
	void ShowRatingType()
	{
		ElementsController.ResetElementSlider ();
		
		// Until the reply arrives, the center label shows a waiting message and the flag stays
		// set.
		WaitingForRatingsListToRecieve = true;		
		SetCenterText(true, Localization.instance.Get("#waiting_for_boss_raid_ratings"));
		// For ACTIVE_RAID only the title is set here. The Refresh_TF text comes from the countdown
		// coroutine.
		if(_State == State.ACTIVE_RAID)
			Title_TF.text = Localization.instance.Get("#guild_boss_rating_window_title");
		else
		if(_State == State.COMPLETED_RAID)
		{
			Title_TF.text = Localization.instance.Get("#last_boss_raid_window_title");
			Refresh_TF.text = Localization.instance.Get("#last_boss_raid_window_descr");
		}
		
		GuildBossRaidData bossRaid = GetBossRaid();
		if (bossRaid == null)
		{
			Debug.LogError ("bossRaid == null");
			return;
		}
		long currRaidId =  bossRaid.raidId;
		// The reply is delivered later, to RecieveRaitingList.
		JalviRo.GetBossRaidRating(currRaidId);
		
		SetDescriptionActive(true);
	}
	
	public static GuildBossRaidData GetBossRaid()
	{
		if(instance._State == State.ACTIVE_RAID)
			return JalviRo.AllGuildInfo.GetActiveBossRaid(false);
		else
		if(instance._State == State.COMPLETED_RAID)
			return JalviRo.AllGuildInfo.GetCompletedBossRaid(false);
		else
			return null;
	}
	
	public void RecieveRaitingList(List<GuildBossRaidRatingData> rating_list)
	{
		WaitingForRatingsListToRecieve = false;
		
		// Init runs even for an empty list, so the old rows are replaced. In that case the center
		// label says that no ratings were received.
		ElementsController.Init(rating_list);
		if(rating_list.Count > 0)
			SetCenterText(false, string.Empty);
		else
		{
			SetCenterText(true, Localization.instance.Get("#no_guild_boss_rating_recieved"));
		}
	}
	
	void SetDescriptionActive(bool _active)
	{
		Refresh_TF.gameObject.SetActive (_active);
	}
	
	void SetCenterText(bool _active, string center_text="")
	{
		CenterText_TF.gameObject.SetActive (_active);
		CenterText_TF.text = center_text;
	}
	
	void UpdateDescriptionText()
	{
		// This always reads the active raid, which matches the only state in which the coroutine
		// is started.
		GuildBossRaidData bossRaid =  JalviRo.AllGuildInfo.GetActiveBossRaid(false);
		
		TimeSpan time_left = bossRaid.UntilEndRaid ();

		string time_text = string.Empty;
		
		// Two layouts are used. With at least one day left, days and hours are shown unpadded, so
		// 2 days 4 hours gives 2 and 4. Otherwise hours, minutes and seconds are padded to two
		// digits, so 5h 3m 9s gives 05, 03 and 09.
		if(time_left.Days > 0)
		{			
			time_text = Localization.instance.Get("#guild_boss_rating_window_time_until_refresh_days");
			time_text = time_text.Replace( "%day%", time_left.Days.ToString());
			time_text = time_text.Replace( "%hour%", time_left.Hours.ToString());
		}
		else
		{
			time_text = Localization.instance.Get("#guild_boss_rating_window_time_until_refresh_hours");
			string hours = time_left.Hours >= 10 ? time_left.Hours.ToString() : "0"+time_left.Hours.ToString();
			string minutes = time_left.Minutes >= 10 ? time_left.Minutes.ToString() : "0"+time_left.Minutes.ToString();
			string seconds = time_left.Seconds >= 10 ? time_left.Seconds.ToString() : "0"+time_left.Seconds.ToString();
			
			time_text = time_text.Replace( "%hour%", hours);
			time_text = time_text.Replace( "%minute%", minutes);
			time_text = time_text.Replace( "%second%", seconds);
		}
		
		Refresh_TF.text = time_text;
	}
	
	void onCloseButtonClick()
	{
		VoidDelegate action =		
			delegate
		{	
			WindowManager.HideWindow(NAME, true);			
		};
		
		// The hide runs inside the fade tween's delegate, so the window closes as part of the
		// transition.
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(action, 1f);
		
	}
	
	public override void Show()
	{
		base.Show();
		// A completed raid has no countdown, so any running chain is stopped.
		if (_State == State.ACTIVE_RAID)
			StartCoroutine ("UpdateTimeText");
		else
			StopCoroutine ("UpdateTimeText");
	}
	
	public override void Hide()
	{		
		base.Hide();
		StopCoroutine("UpdateTimeText");
	}
	
	public static void ShowPrevRatingWindow()
	{		
		// Reopens the window without changing _State or sending a new request, so the previous
		// rows stay.
		WindowManager.ShowWindow(NAME);
	}
	
	public static void HideRatingWindow()
	{	
		WindowManager.HideWindow(NAME, true);
	}
}
