/*
 * Runs the full-screen "completed" popup for a finished building or an applied boost, with a
 * looping salute effect. setBuildCompleted and setBoostCompleted fill either the building sprite
 * or a boost icon, then share commonFings to set the text and store the callback. Clicking the
 * frame hides the popup and invokes that callback. A static showing flag is shared by all
 * instances, so the salute loop starts only on the first show after a hide. Child objects are
 * found by name on first use and cached.
 */
using System;
using UnityEngine;


public class GuildCastleCollectEffectController : MonoBehaviourExt
{
	private UILabel _Upgaded_TF;

	private UISprite _Building_Sprite;

	/// <summary>
	/// Records that the lookup was done, so a missing LoadFromAtlasChangeable returns null later
	/// without searching again.
	/// </summary>
	private bool _loadPictureInited;

	private LoadFromAtlasChangeable _loadPicture;

	private Transform _boostPlace;

	private GameObject _clickPlace;

	private static GameObject _Castle_salute;

	private Common.VoidDelegate onHide;

	private static bool showing;

	private UILabel Upgaded_TF
	{
		get
		{
			if (this._Upgaded_TF == null)
			{
				this._Upgaded_TF = transform.Find("Upgraded_TF").GetComponent<UILabel>();
			}
			return this._Upgaded_TF;
		}
	}

	private UISprite Building_Sprite
	{
		get
		{
			if (this._Building_Sprite == null)
			{
				this._Building_Sprite = transform.Find("Building_Sprite").GetComponent<UISprite>();
			}
			return this._Building_Sprite;
		}
	}

	private LoadFromAtlasChangeable loadPicture
	{
		get
		{
			if (this._loadPicture == null && !this._loadPictureInited)
			{
				this._loadPicture = this.Building_Sprite.GetComponent<LoadFromAtlasChangeable>();
				this._loadPictureInited = true;
			}
			return this._loadPicture;
		}
	}

	private Transform boostPlace
	{
		get
		{
			if (this._boostPlace == null)
			{
				this._boostPlace = transform.Find("BoostPref");
			}
			return this._boostPlace;
		}
	}

	private GameObject clickPlace
	{
		get
		{
			if (this._clickPlace == null)
			{
				this._clickPlace = transform.Find("frame").gameObject;
			}
			return this._clickPlace;
		}
	}

	private static GameObject Castle_salute
	{
		get
		{
			if (GuildCastleCollectEffectController._Castle_salute == null)
			{
				GuildCastleCollectEffectController._Castle_salute = (GameObject)Resources.Load("Prefabs/Effects/Castle_salute");
			}
			return GuildCastleCollectEffectController._Castle_salute;
		}
	}

	public GuildCastleCollectEffectController()
	{
	}

	public void setBuildCompleted(string descr, string sprite, Common.VoidDelegate onEnd)
	{
		this.boostPlace.gameObject.SetActive(false);
		if (this.loadPicture != null)
		{
			this.loadPicture.setPictureName(sprite);
		}
		this.Building_Sprite.spriteName = sprite;
		this.Building_Sprite.MakePixelPerfect();
		// After MakePixelPerfect the sprite's height is clamped to 200–400 units and the width is
		// scaled by the same factor. For example, 100×150 becomes about 133×200, and 300×500
		// becomes 240×400.
		float single = 200f;
		float single1 = this.Building_Sprite.transform.localScale.y;
		if (single1 > 400f)
		{
			single = 400f;
		}
		if (single1 < 200f || single1 > 400f)
		{
			float single2 = single / single1;
			Transform building_Sprite = this.Building_Sprite.transform;
			float single3 = single;
			Vector3 localScale = this.Building_Sprite.transform.localScale;
			building_Sprite.localScale = new Vector3(single2 * localScale.x, single3, this.Building_Sprite.transform.localScale.z);
		}
		this.Building_Sprite.gameObject.SetActive(true);
		this.commonFings(descr, onEnd);
	}

	private void setIcon(string boostName)
	{
		foreach (Transform child in this.boostPlace)
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(SkillItemController.getBoostPref(boostName));
		gameObject.transform.parent = this.boostPlace;
		gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
	}

	public void setBoostCompleted(string descr, string sprite, Common.VoidDelegate onEnd)
	{
		this.boostPlace.gameObject.SetActive(true);
		this.Building_Sprite.gameObject.SetActive(false);
		this.setIcon(sprite);
		this.commonFings(descr, onEnd);
	}

	/// <summary>
	/// The salute starts only if no popup is showing yet; the text and the callback are replaced on
	/// every call.
	/// </summary>
	private void commonFings(string descr_to_set, Common.VoidDelegate onEnd)
	{
		if (!GuildCastleCollectEffectController.showing)
		{
			this.makeSalute();
		}
		GuildCastleCollectEffectController.showing = true;
		this.gameObject.SetActive(true);
		this.Upgaded_TF.text = descr_to_set;
		this.onHide = onEnd;
	}

	/// <summary>
	/// Spawns one salute at a random position, then schedules the next for 0.2 seconds before this
	/// one's particle lifetime ends. The chain stops once the popup object is inactive.
	/// </summary>
	private void makeSalute()
	{
		Common.VoidDelegate onSaluteEnd = () => {
			if (base.gameObject.activeSelf)
			{
				this.makeSalute();
			}
		};
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(GuildCastleCollectEffectController.Castle_salute);
		gameObject.transform.parent = base.transform;
		Vector2 randomCoord = this.getRandomCoord();
		gameObject.transform.position = new Vector3(randomCoord.x, randomCoord.y, gameObject.transform.position.z);
		float single = gameObject.GetComponent<ParticleSystem>().startLifetime - 0.2f;
		Initializer.WaitForProcedure(single, onSaluteEnd);
	}

	/// <summary>
	/// x is drawn from 50 units inside each side of the screen width. y is drawn from 50 below the
	/// top position to 50 above top plus two thirds of the screen height.
	/// </summary>
	private Vector2 getRandomCoord()
	{
		float single = Initializer.instance.LeftScreenPos();
		float single1 = Initializer.instance.TopScreenPos();
		float single2 = UnityEngine.Random.Range(single + 50f, single - 50f + Initializer.instance.GetWorldWidth());
		float single3 = UnityEngine.Random.Range(single1 - 50f, single1 + 50f + Initializer.instance.GetWorldHeight() * 2f / 3f);
		return new Vector2(single2, single3);
	}

	private void onApplyClick()
	{
		base.gameObject.SetActive(false);
		// Clearing the static flag lets the next popup restart the salute loop. The callback runs
		// after the popup is hidden.
		GuildCastleCollectEffectController.showing = false;
		if (this.onHide != null)
		{
			this.onHide();
		}
	}

	private void Start()
	{
		ButtonEventListener.AddFunctionToButton(this.clickPlace, new Common.VoidDelegate(this.onApplyClick));
	}
}
