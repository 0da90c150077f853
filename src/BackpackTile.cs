/*
 * A backpack grid tile with a lock and unlock state, level and hint indicators, a dark tint and a
 * press handler. Setting tileState runs UpdateState, which sets the darkness, the unlock-rank
 * marker, availToUnlock, the lock icon and the indicators for that state, then hides both hint
 * icons. OnPress branches on availToUnlock and tileState. It can forward presses to the unlock
 * button, switch the team panel to the army view, or animate a label for a locked tile. The
 * highlight overrides kill any running Frame tween before changing the frame.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

public class BackpackTile : Tile
{
    public enum State
    {
        OPEN,
        CAN_UNLOCK,
        LOCKED,
        ON_CAMP
    }

    public enum HintIconState
    {
        NO,
        MEELE,
        RANGED
    }

    private State _state;
    public bool availToUnlock;
    public UIImageButton Button;
    public UISprite InbornIndicator;
    public UISprite LockIndicator;
    public UILabel TopLevelIndicator;
    public UILabel LockLabel;
    public UILabel unlockRank;
    public GameObject rankOpen;
    public UISprite Meele_Icon;
    public UISprite Ranged_Icon;

    private static Color YELLOW = MyUtil.GetColor(255f, 228f, 0f, 1f);
    private static Color YELLOW_FADED = MyUtil.GetColor(255f, 228f, 0f, 0.11f);
    private static Color GREEN = MyUtil.GetColor(144f, 255f, 0f, 1f);
    private static Color GREEN_FADED = MyUtil.GetColor(144f, 255f, 0f, 0.4f);
	/// <summary>
	/// Grey multiplier that SetDark applies to the tile background and decor.
	/// </summary>
	private static Color DARK_COLOR = new Color(0.7f, 0.7f, 0.7f, 1f);

    /// <summary>
    /// Every assignment reruns UpdateState, even when the value is unchanged.
    /// </summary>
    public State tileState
	{
		get { return this._state; }
        set
        {
            _state = value;
            UpdateState();
        }
    }

    void UpdateState()
    {
        // Only CAN_UNLOCK sets availToUnlock and shows the rank marker, and only LOCKED shows the
        // lock icon. OPEN leaves the level indicators as they are.
        switch (tileState)
        {
            case State.OPEN:
                SetNewTileState(false);
                SetDark(false);
                this.availToUnlock = false;
                LockIndicator.enabled = false;
                break;
            case State.CAN_UNLOCK:
                SetNewTileState(true);
                SetDark(true);
                this.availToUnlock = true;
                SetIndicatorsEnabled(false, false);
                LockIndicator.enabled = false;
                break;
            case State.LOCKED:
                SetNewTileState(false);
                SetDark(true);
                this.availToUnlock = false;
                SetIndicatorsEnabled(false, false);
                LockIndicator.enabled = true;
                break;
            case State.ON_CAMP:
                SetNewTileState(false);
                SetDark(false);
                this.availToUnlock = false;
                SetIndicatorsEnabled(false, false);
                LockIndicator.enabled = false;
                break;
        }
        SetHintIcon(HintIconState.NO);
    }

    public void SetHintIcon(HintIconState hint_state)
    {
        Meele_Icon.gameObject.SetActive(hint_state == HintIconState.MEELE);
        Ranged_Icon.gameObject.SetActive(hint_state == HintIconState.RANGED);
    }

    public void SetIndicatorsEnabled
        (bool topLevelIndicator, bool inbornIndicator, int level = -1,
         bool isTopLevel = false, bool isWarlord = false, ModifierType inbornModifier = ModifierType.GOLD,
         float levelZ = 999f)
    {
        // Both indicators are switched off first, then the level label follows topLevelIndicator.
        // Its text is set even while hidden, so the default level reads -1. A levelZ of 999 leaves
        // the label's z unchanged.
        TopLevelIndicator.enabled = false;
        InbornIndicator.enabled = false;
        this.TopLevelIndicator.enabled = topLevelIndicator;
        this.TopLevelIndicator.text = level.ToString() + "";
        this.TopLevelIndicator.color = isTopLevel ? Color.green : new Color(1f, 0.95f, 0.8f);
        if (levelZ != 999f)
        {
            this.TopLevelIndicator.transform.localPosition = new Vector3(this.TopLevelIndicator.transform.localPosition.x,
                                                                         this.TopLevelIndicator.transform.localPosition.y,
                                                                         levelZ);
        }
    }

	void SetNewTileState(bool enable)
	{
        this.rankOpen.SetActive(enable);
        this.unlockRank.gameObject.SetActive(enable);
        if (enable)
        {
            // The shown rank is the difference from GetUnlockTileLevelDiference plus the current
            // Level: for example, 3 + 12 shows 15.
            this.unlockRank.text = (UserDataStorage.GetUnlockTileLevelDiference() + UserDataStorage.Level).ToString();
        }
	}

    public void OnUnlockClick()
    {
        BuySlotWindow.ShowBuySlotWindow(this.Coords);
    }

    void PressButton(bool _pressed)
    {
        Button.OnPress(_pressed);
    }

    #region Highlighting
    protected override void SetBackpackBlinkingHighlighted()
    {
        // Any running frame tween is killed first so blinks do not stack. Camp tiles then get no
        // blink.
        HOTween.Kill(this.Frame);
		if (_state == State.ON_CAMP)
		{
			return;
		}
        Frame.enabled = true;
        Frame.transform.localScale = FrameNormalScale;
		Frame.color = GREEN;
		MyUtil.BounceTweenColor(this.Frame, 0.75f, GREEN, GREEN_FADED, null, null, true, EaseType.EaseInCubic, EaseType.EaseOutCubic);
    }

    protected override void SetNotHighlighted()
    {
        HOTween.Kill(this.Frame);
        this.Frame.color = Color.white;
        this.Frame.transform.localScale = FrameNormalScale;
        Frame.enabled = false;
    }
    #endregion

	void OnPress(bool pressed)
	{
		if (availToUnlock)
		{
			// Presses reach the unlock button only when the pointer is over this tile and no
			// monster is under it. A release is always forwarded, so the button gets its unpress.
			bool flag = Collided(Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition));
			bool pressAllowed = MoveMonstersController.GetMonsterUnderMouse() == null && flag;
			if (pressAllowed)
			{
				PressButton(pressed);
			}
			if (!pressed)
			{
				PressButton(pressed);
			}
		}
		else if (tileState == State.OPEN)
		{
			// Tapping an empty open tile switches the team panel to the army view. This needs the
			// level-choice or PvP window to be shown, with nothing being dragged and nothing under
			// the pointer.
			if (MoveMonstersController.GetArmyMonsterOnTile(this) == null && MonsterActionBehaviour<MoveBehaviour>.instance.draggingMonster == null && (WindowScriptCore<ChooseLevelWindow>.IsInstantiatedAndShown() || WindowScriptCore<PvPWindow>.IsInstantiatedAndShown()) && MoveMonstersController.GetMonsterUnderMouse() == null)
			{
				WindowScriptCore<TeamPanelWindow>.instance.SwitchToArmy();
			}
		}
		else if (tileState == State.LOCKED && !pressed && MonsterActionBehaviour<MoveBehaviour>.instance.draggingMonster == null)
		{
			int unlockTileLevelDiference = UserDataStorage.GetUnlockTileLevelDiference();
			// A value of -1 means no unlock level is reported, so no label is shown. Otherwise the
			// label shows the required level, fades in over 0.2s, fades out after 0.4s, and rises
			// from y 50 to 90 over 0.6s.
			if (unlockTileLevelDiference != -1)
			{
                LockLabel.text = Localization.instance.Get("#locked_tile").Replace("%val%", (unlockTileLevelDiference + UserDataStorage.Level).ToString());
				LockLabel.alpha = 0f;
				LockLabel.transform.localPosition = new Vector3(0f, 50f, LockLabel.transform.localPosition.z);
				HOTween.To(LockLabel, 0.2f, new TweenParms().Prop("alpha", 1));
				HOTween.To(LockLabel, 0.2f, new TweenParms().Prop("alpha", 0).Delay(0.4f));
				HOTween.To(LockLabel.transform, 0.6f, new TweenParms().Prop("localPosition", new Vector3(LockLabel.transform.localPosition.x, 90f, LockLabel.transform.localPosition.z)));
			}
		}
	}

    public override void SetDark(bool _dark)
	{
		var color = _dark ? DARK_COLOR : Color.white;
		// Tints the background and decor together and records isDark.
		tile_bg.color = tile_decor.color = color;
        isDark = _dark;
    }
}
