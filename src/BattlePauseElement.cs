/*
 * Shows and hides a sliding pause panel during a battle. The panel shows a localized tip, or in
 * multiplayer a PvP attack-multiplier description. ShowHelp arms a turn countdown and slides the
 * panel in. ForwardClicked is called once per turn: it increments the shared skill-turn counter
 * and, once the countdown has run out outside multiplayer, slides the panel back out. The
 * battlefield progress display is hidden while the panel is up and comes back only when the hide
 * tween completes.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using CodeStage.AntiCheat.ObscuredTypes;

public class BattlePauseElement : MonoBehaviour {

	/// <summary>
	/// Resting local position; the hidden position is 100 units above it.
	/// </summary>
	private static Vector3 POSITION = new Vector3(0, 355f, -16f);
	private static float SHOW_TIME = 0.4f;
	
	private UILabel __descr;
	private UILabel _descr {
		get {
			if (__descr == null) {
				__descr = transform.Find("StaticMessageDescr_TF").GetComponent<UILabel>();
			}
			return __descr;
		}
	}

	private UISprite __fade;
	private UISprite _fade {
		get {
			if (__fade == null) {
				__fade = transform.Find("BackFade").GetComponent<UISprite>();
			}
			return __fade;
		}
	}

	private bool shown = false;
	private int turns = 0;

	/// <summary>
	/// Index of the next single-player tip key; it cycles from 1 up to battle_pause_tip_num minus
	/// one.
	/// </summary>
	private int tipNum = 1;

	public void ShowHelp(int _turns) {
		shown = true;
		turns = _turns;
		Show();
	}

	public void HideHelp() {
		Hide();
	}

	public void ForwardClicked() {
		FieldController.skillTurnsCount += 1;
		if (UserDataStorage.currentLevel != null && UserDataStorage.InGuildRaidBossLevel) {
			BattlefieldWindow.UpdateTurnCount();
		}
		if (!shown) {
			return;
		}
		// With turns 2, the panel hides on the third ForwardClicked after ShowHelp: 2 becomes 1,
		// then 0, then it hides. In multiplayer it never hides here and turns keeps decreasing.
		if (turns <= 0 && !FieldController.isMultiplayer) {
			Hide();
		} else {
			turns--;
		}
	}

    private void Show() {
			
			WindowScriptCore<BattlefieldWindow>.instance.SetProgressVisible(false);

		string text = string.Empty;
			
			if (FieldController.isMultiplayer) {
				text = Localization.instance.Get("#pvp_pause_descr").Replace("%val%", (Constants.PVP_LONG_BATTLE_ATTACK_MULT + FieldController.PvPBuffsScale) + string.Empty);
			} else {
				text = Localization.instance.Get("#pause_battlefield_descr_" + tipNum);
			}

			// The tip index advances even when the multiplayer text was chosen.
			tipNum++;
			if (tipNum >= Constants.battle_pause_tip_num)
				tipNum = 1;
			
			_descr.text = text;
		
		bool shouldAnime = gameObject.activeSelf;	
			
        HOTween.Kill(transform);

        // If the panel is already active and at rest, it returns without restarting the slide,
        // after the text has already been updated.
        if (Vector3.Magnitude(POSITION - transform.localPosition) < 1f && shouldAnime) {
            return;
        }
		
		// The panel starts 100 units above rest so the tween slides it down into place.
		transform.localPosition = POSITION + new Vector3(0, 100f, 0);

        gameObject.SetActive(true);
		
		HOTween.To(transform, SHOW_TIME, new TweenParms().Prop("localPosition", POSITION));
    }

    private void Hide() {


		// Deactivating the panel and restoring the progress display wait until the slide-out
		// finishes.
		TweenDelegate.TweenCallback callback = delegate {
			gameObject.SetActive(false);
			
			WindowScriptCore<BattlefieldWindow>.instance.SetProgressVisible(true);
			return;
		};	
		
		HOTween.To(transform, SHOW_TIME, new TweenParms().Prop("localPosition", POSITION + new Vector3(0, 100f, 0)).OnComplete(callback));
		// shown is cleared at once, so later ForwardClicked calls only count skill turns.
		shown = false;
    }
}
