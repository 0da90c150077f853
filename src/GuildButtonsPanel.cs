/*
 * Builds the guild window's tab bar. Start wires each tab button to a click handler. ShowState is
 * called with the current window state to show or hide tabs by guild membership and to highlight
 * the chosen one. Most tabs go through SendChangeState, which either switches the open GuildWindow
 * with a fade or opens it in the requested state. The map and guild-sector tabs instead fade to a
 * map sector. Collided lets callers test whether a screen press lands on any child button
 * collider.
 */
using System;
using UnityEngine;


public class GuildButtonsPanel : MonoBehaviourExt
{
	[SerializeField]
	private GuildTabButton MapButton;

	[SerializeField]
	private GuildTabButton OverviewButton;

	[SerializeField]
	private GuildTabButton GuildsButton;

	[SerializeField]
	private GuildTabButton MembersButton;

	[SerializeField]
	private GuildTabButton GuildsAssortmentButton;

	[SerializeField]
	private GuildTabButton GuildSectorButton;

	[SerializeField]
	private GuildTabButton AttackButton;

	[SerializeField]
	private GuildTabButton GuildsRatingButton;

	[SerializeField]
	private GuildTabButton CreateGuildButton;

	[SerializeField]
	private GuildTabButton DonateButton;

	[SerializeField]
	private UILabel donateButtonLabel;

	/// <summary>
	/// Offset of the "rank too low" flying text from the create-guild button: 100 units straight
	/// up.
	/// </summary>
	private static UnityEngine.Vector3 CREATE_GUILD_FLY_TEXT_SHIFT;

	/// <summary>
	/// The flying text is drawn 1.5 times larger in x and y, with depth unchanged.
	/// </summary>
	public static UnityEngine.Vector3 CREATE_GUILD_FLY_TEXT_SCALE;

	static GuildButtonsPanel()
	{
		CREATE_GUILD_FLY_TEXT_SHIFT = new UnityEngine.Vector3(0f, 100f, 0f);
		CREATE_GUILD_FLY_TEXT_SCALE = new UnityEngine.Vector3(1.5f, 1.5f, 1f);
	}

	private void Start()
	{
		// MapButton is the only tab checked for null, so it may be left unassigned; every other
		// button field must be set or Start throws.
		if (this.MapButton != null)
		{
			ButtonEventListener.AddFunctionToButton(this.MapButton.gameObject, new Common.VoidDelegate(this.OnMapButtonClick));
		}
		ButtonEventListener.AddFunctionToButton(this.GuildsButton.gameObject, new Common.VoidDelegate(this.OnGuildsButtonClick));
		ButtonEventListener.AddFunctionToButton(this.GuildsAssortmentButton.gameObject, new Common.VoidDelegate(this.OnGuildAssortmentButtonClick));
		ButtonEventListener.AddFunctionToButton(this.GuildsRatingButton.gameObject, new Common.VoidDelegate(this.OnGuildRatingButtonClick));
		ButtonEventListener.AddFunctionToButton(this.MembersButton.gameObject, new Common.VoidDelegate(this.OnMembersButtonClick));
		ButtonEventListener.AddFunctionToButton(this.OverviewButton.gameObject, new Common.VoidDelegate(this.OnOverviewButtonClick));
		ButtonEventListener.AddFunctionToButton(this.AttackButton.gameObject, new Common.VoidDelegate(this.OnAttackButtonClick));
		ButtonEventListener.AddFunctionToButton(this.CreateGuildButton.gameObject, new Common.VoidDelegate(this.OnCreateGuildButtonClick));
		ButtonEventListener.AddFunctionToButton(this.DonateButton.gameObject, new Common.VoidDelegate(this.OnDonateButtonClick));
		ButtonEventListener.AddFunctionToButton(this.GuildSectorButton.gameObject, new Common.VoidDelegate(this.OnGuildSectorButtonClick));
	}

	/// <summary>
	/// Membership decides which tabs appear. Guild tabs show only for members, while create, rating
	/// and assortment show only for non-members. The map tab is never toggled here. Exactly one tab
	/// matching _state is marked chosen, and CreateGuildButton and MapButton are never marked.
	/// </summary>
	public void ShowState(GuildWindow.GuildWindowState _state)
	{
		bool inGuild = JalviRo.AllGuildInfo.PlayerInGuild();
		this.GuildsButton.gameObject.SetActive(inGuild);
		this.MembersButton.gameObject.SetActive(inGuild);
		this.OverviewButton.gameObject.SetActive(inGuild);
		this.AttackButton.gameObject.SetActive(inGuild);
		this.DonateButton.gameObject.SetActive(inGuild);
		this.GuildSectorButton.gameObject.SetActive(inGuild);
		this.CreateGuildButton.gameObject.SetActive(!inGuild);
		this.GuildsRatingButton.gameObject.SetActive(!inGuild);
		this.GuildsAssortmentButton.gameObject.SetActive(!inGuild);
		this.GuildsButton.SetChosen((_state == GuildWindow.GuildWindowState.Guilds ? true : false));
		this.MembersButton.SetChosen((_state == GuildWindow.GuildWindowState.Members ? true : false));
		this.OverviewButton.SetChosen((_state == GuildWindow.GuildWindowState.Overview ? true : false));
		this.DonateButton.SetChosen((_state == GuildWindow.GuildWindowState.Donate ? true : false));
		this.AttackButton.SetChosen((_state == GuildWindow.GuildWindowState.Attack ? true : false));
		this.GuildsRatingButton.SetChosen((_state == GuildWindow.GuildWindowState.Rating ? true : false));
		this.GuildsAssortmentButton.SetChosen((_state == GuildWindow.GuildWindowState.Assortment ? true : false));
		this.GuildSectorButton.SetChosen((_state == GuildWindow.GuildWindowState.GuildSector ? true : false));
		// The donate label switches to the "_active" localization key while the Donate state is
		// shown, so its text can differ from the inactive tab.
		this.donateButtonLabel.text = Localization.instance.Get("#guild_window_donate_tab_button" + (_state == GuildWindow.GuildWindowState.Donate ? "_active" : string.Empty));
	}

	private void OnMapButtonClick()
	{
		// The sector change runs inside the fade callback, so the map switches while the screen is
		// covered.
		Common.VoidDelegate onFade = () => {
			MapManager.instance.setNewSectorState(SectorTypeEnum.Sector);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(onFade, 1f, null);
	}

	private void OnGuildsButtonClick()
	{
		this.SendChangeState(GuildWindow.GuildWindowState.Guilds);
	}

	private void OnGuildRatingButtonClick()
	{
		this.SendChangeState(GuildWindow.GuildWindowState.Rating);
	}

	private void OnGuildAssortmentButtonClick()
	{
		this.SendChangeState(GuildWindow.GuildWindowState.Assortment);
	}

	private void OnMembersButtonClick()
	{
		this.SendChangeState(GuildWindow.GuildWindowState.Members);
	}

	private void OnOverviewButtonClick()
	{
		this.SendChangeState(GuildWindow.GuildWindowState.Overview);
	}

	private void OnAttackButtonClick()
	{
		// Clicks are silently ignored until guild wars report ready, so the Attack state cannot be
		// entered from this button before then.
		if (JalviRo.AllGuildInfo.GuildWarsReady())
		{
			this.SendChangeState(GuildWindow.GuildWindowState.Attack);
		}
	}

	private void OnDonateButtonClick()
	{
		this.SendChangeState(GuildWindow.GuildWindowState.Donate);
	}

	/// <summary>
	/// If GuildWindow is already on screen, only its state changes, with a fade. Otherwise the
	/// window is opened directly in that state, with -1 passed as the second argument.
	/// </summary>
	private void SendChangeState(GuildWindow.GuildWindowState _state)
	{
		if (WindowScriptCore<GuildWindow>.IsInstantiatedAndShown())
		{
			WindowScriptCore<GuildWindow>.instance.ShowStateWithFade(_state);
		}
		else
		{
			GuildWindow.ShowGuildWindowWithState(_state, -1);
		}
	}

	private void OnCreateGuildButtonClick()
	{
		int requiredRank = GuildsDataHelper.RankForCreate();
		// The create window opens only at or above the required rank. For example, with a required
		// rank of 10 and level 7, a flying text appears instead with %val% replaced by "10".
		if (UserDataStorage.Level >= requiredRank)
		{
			GuildEditWindow.ShowGuildEditWindow();
		}
		else
		{
			string text = Localization.instance.Get("#create_guild_lock_rank").Replace("%val%", requiredRank.ToString());
			TextField.MakeFlyingText(this.CreateGuildButton.transform, GuildButtonsPanel.CREATE_GUILD_FLY_TEXT_SHIFT, text, UnityEngine.Color.white, GuildButtonsPanel.CREATE_GUILD_FLY_TEXT_SCALE, "Badaboom", 0);
		}
	}

	private void OnGuildSectorButtonClick()
	{
		// Guild levels and the active boss raid are requested before the fade starts. Both calls
		// pass true.
		JalviRo.AllGuildInfo.GetGuildLevels(true);
		JalviRo.AllGuildInfo.GetActiveBossRaid(true);
		// The swap happens while the screen is faded. The map is set to the guild sector,
		// MapWindow is shown, then GuildWindow is hidden.
		Common.VoidDelegate onFade = () => {
			MapManager.instance.setNewSectorState(SectorTypeEnum.GuildSector);
			WindowManager.ShowWindow(WindowScriptCore<MapWindow>.NAME, null, true, false, false, string.Empty);
			WindowManager.HideWindow(WindowScriptCore<GuildWindow>.NAME, true);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(onFade, 1f, null);
	}

	/// <summary>
	/// Only direct children of this panel that carry a BoxCollider are tested. It returns true at
	/// the first hit and false if none match.
	/// </summary>
	public bool Collided(UnityEngine.Vector3 pressPosition)
	{
		foreach (Transform child in base.transform)
		{
			UnityEngine.BoxCollider component = child.GetComponent<UnityEngine.BoxCollider>();
			if (component != null)
			{
				UnityEngine.Camera uI_camera = Initializer.UI_camera;
				UnityEngine.Bounds bounds = component.bounds;
				// The press is projected into world space at the collider's own centre depth, so
				// the containment test is made in the collider's plane.
				UnityEngine.Vector3 vector = uI_camera.ScreenToWorldPoint(new UnityEngine.Vector3(pressPosition.x, pressPosition.y, bounds.center.z));
				UnityEngine.Bounds bounds2 = component.bounds;
				if (bounds2.Contains(vector))
				{
					return true;
				}
			}
		}
		return false;
	}
}
