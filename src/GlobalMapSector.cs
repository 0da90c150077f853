/*
 * Shows one sector marker on the global map and, while the map manager has started, marks it
 * unlocked when sectorId is at most the stored last sector and current when it equals it. Only an
 * unlocked marker gets a click handler. A click zooms the background, fades the panel and, once
 * the fade ends, closes the global map, while the map manager tweens to the sector at once.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core.Easing;
using Holoville.HOTween.Core;

public class GlobalMapSector : MonoBehaviourExt
{
	UISprite _icon;
	UILabel _label;
	GameObject _Effect;
	
	private UISprite icon
	{
		get
		{
			if (_icon == null)
			{
				_icon = transform.Find("Sector_image").GetComponent<UISprite>();
			}
			return _icon;
		}
	}

	private UILabel label
	{
		get
		{
			if (_label == null)
			{
				_label = transform.Find("Sector_Label").GetComponent<UILabel>();
			}
			return _label;
		}
	}

	private GameObject Effect
	{
		get
		{
			if (_Effect == null)
			{
				_Effect = transform.Find("GlobalMapShine").gameObject;
			}
			return _Effect;
		}
	}

	public int sectorId = 1;

	float TWEEN_TIME = 0.15f;

	void Start()
	{
		label.text = Localization.instance.Get("#sector_" + sectorId + "_name");
	}

	void OnEnable()
	{
		// Both flags stay false until the map manager has started, so every sector then shows as
		// locked; with lastSectorId 3, sectors 1 to 3 are unlocked and only sector 3 shines.
		bool isCurrent = false, isUnlocked = false;
		if (MapManager.instance.started)
		{
			isUnlocked = sectorId <= UserDataStorage.lastSectorId;
		}
		if (MapManager.instance.started)
		{
			isCurrent = sectorId == UserDataStorage.lastSectorId;
		}

		Effect.SetActive(isCurrent);

		// The shine child is skipped because its state was already set from isCurrent rather than
		// isUnlocked.
		for (int i = transform.childCount - 1; i > -1; --i)
		{
			if (transform.GetChild(i).name != "GlobalMapShine")
				transform.GetChild(i).gameObject.SetActive(isUnlocked);
		}
		icon.spriteName = isUnlocked ? "check_krug_green" : "check_krug_bg";
		if (isUnlocked)
		{
			ButtonEventListener.AddFunctionToButton(gameObject, OnSectorClicked);
		}
		else
		{
			ButtonEventListener.RemoveFunctionFromButton(gameObject);
		}
	}

	void OnSectorClicked()
	{
		// Expects the marker's grandparent to hold a GlobalMapBGContainer child and a UIPanel.
		Transform BG = transform.parent.parent.Find("GlobalMapBGContainer");
		UIPanel panel = transform.parent.parent.GetComponent<UIPanel>();
		var tween = HOTween.To(BG, TWEEN_TIME, new TweenParms().Prop("localScale", new Vector3(5, 5, 1)).Ease(EaseType.EaseInCubic));
		// Runs after the alpha fade ends and restores scale and alpha, so the global map looks
		// unchanged the next time it opens.
		TweenDelegate.TweenCallback callback = () =>
		{
			WindowScriptCore<MapWindow>.instance.fadeGlobalMapChange = false;
			WindowScriptCore<MapWindow>.instance.OnCloseMapClicked();
			BG.localScale = new Vector3(1, 1, 1);
			panel.alpha = 1f;
		};
		var tween2 = HOTween.To(panel, TWEEN_TIME, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInCubic).OnComplete(callback));
		// sectorId starts at 1 while the tween takes a zero-based index, so sector 1 becomes 0.
		MapManager.instance.TweenToSectorOnStart(sectorId - 1);
	}

}
