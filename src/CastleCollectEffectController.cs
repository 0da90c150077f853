/*
 * Shows a completion popup for a finished building, with its sprite resized, or a finished
 * research, with a boost icon, and fires repeating salute effects while it stays open. Both public
 * setters set up their half of the view and then call commonFings, which sets the text and stores
 * the close callback. Clicking the frame runs onApplyClick, which hides the popup and invokes that
 * callback. The static showing flag is shared by all instances, so a salute chain starts only when
 * no popup is already marked as showing.
 */
using UnityEngine;

public class CastleCollectEffectController : MonoBehaviourExt {
	private UILabel _Upgaded_TF;
	private static GameObject _Castle_salute = null;
	private static GameObject Castle_salute {
		get {
			if (_Castle_salute == null) {
				_Castle_salute = Resources.Load("Prefabs/Effects/Castle_salute") as GameObject;
			}
			return _Castle_salute;
		}
	}
	private UILabel Upgaded_TF {
		get {
			if (_Upgaded_TF == null) {
				_Upgaded_TF = this.transform.Find("Upgraded_TF").GetComponent<UILabel>();
			}
			return _Upgaded_TF;
		}
	}
	private UISprite _Building_Sprite;
	private UISprite Building_Sprite {
		get {
			if (_Building_Sprite == null) {
				_Building_Sprite = transform.Find("Building_Sprite").GetComponent<UISprite>();
			}
			return _Building_Sprite;
		}
	}
	private LoadFromAtlasChangeable loadPicture {
		get {
			// The separate flag makes the lookup run once even when Building_Sprite has no
			// LoadFromAtlasChangeable, so a null result is cached instead of searched for on every
			// access.
			if (_loadPicture == null && !_loadPictureInited) {
				_loadPicture = Building_Sprite.GetComponent<LoadFromAtlasChangeable>();
				_loadPictureInited = true;
			}
			return _loadPicture;
		}
	}
	private bool _loadPictureInited = false;
	private LoadFromAtlasChangeable _loadPicture;
	private Transform _boostPlace;
	private Transform boostPlace {
		get {
			if (_boostPlace == null) {
				_boostPlace = transform.Find("BoostPref");
			}
			return _boostPlace;
		}
	}
	private GameObject _clickPlace;
	private GameObject clickPlace {
		get {
			if (_clickPlace == null) {
				_clickPlace = transform.Find("frame").gameObject;
			}
			return _clickPlace;
		}
	}

	private void setIcon (string boostName) {
		// clear
		foreach (Transform child in boostPlace) {
			// Unity destroys these at the end of the frame, so the old icons and the new one
			// briefly coexist under boostPlace.
			Destroy(child.gameObject);
		}
		GameObject boostRes = (GameObject)Instantiate(SkillItemController.getBoostPref(boostName));
		boostRes.transform.parent = boostPlace;
		boostRes.transform.localPosition = new Vector3(0, 0, 0);
	}
	
	public void setBuildCompleted (string descr, string sprite, Common.VoidDelegate onEnd) {
		boostPlace.gameObject.SetActive(false);
		if (loadPicture != null) { loadPicture.setPictureName(sprite); }
		Building_Sprite.spriteName = sprite;
		Building_Sprite.MakePixelPerfect();
		// The target height is 200, or 400 for sprites taller than 400, and heights already within
		// 200..400 keep their pixel-perfect size. Example: native height 500 gives h = 400 and k =
		// 0.8, so the width shrinks by 0.8; height 100 gives h = 200 and k = 2.
		float h = 200;
		float curH = Building_Sprite.transform.localScale.y;
		if (curH > 2 * h) { h = 2 * h; }
		if (curH < 200 || curH > 400) {
			float k = h / curH;
			Building_Sprite.transform.localScale = new Vector3(k * Building_Sprite.transform.localScale.x, h, Building_Sprite.transform.localScale.z);
		} 
		Building_Sprite.gameObject.SetActive(true);
		commonFings(descr, onEnd);
	}	
	
	public void setResearchCompleted (string descr, string sprite, Common.VoidDelegate onEnd) {
		boostPlace.gameObject.SetActive(true);
		Building_Sprite.gameObject.SetActive(false);
		setIcon(sprite);
		commonFings(descr, onEnd);
	}
	private static bool showing = false;
	
	private void commonFings (string descr_to_set, Common.VoidDelegate onEnd) {
		// Because showing is static, a second call while a popup is open reuses the running salute
		// chain instead of starting another.
		if (!showing) {
			makeSalute();
		}
		showing = true;
		this.gameObject.SetActive(true);
		
		this.Upgaded_TF.text = descr_to_set;
		
		this.onHide = onEnd;
	}
	
	void Start () {
		ButtonEventListener.AddFunctionToButton(clickPlace, onApplyClick);
	} 
	private Common.VoidDelegate onHide;
	private void onApplyClick () {
		this.gameObject.SetActive(false);
		showing = false;
		if (WindowScriptCore<CastleNotEnoughWindow>.IsInstantiatedAndShown()) {
			WindowManager.HideWindow(WindowScriptCore<CastleNotEnoughWindow>.NAME, true);
		}
		if (onHide != null) { onHide(); }
		CastleWindow.needToShowEffect = true;
	}
	private void makeSalute () {
		// The chain reschedules itself only while this object is active, so hiding the popup in
		// onApplyClick ends it at the next scheduled call.
		Common.VoidDelegate repeate = () => {
			if (gameObject.activeSelf) { makeSalute(); }
		};
		GameObject tmp_salute = (GameObject)Instantiate(Castle_salute);
		tmp_salute.transform.parent = transform;
		Vector2 salutePos = getRandomCoord();
		tmp_salute.transform.position = new Vector3(salutePos.x, salutePos.y, tmp_salute.transform.position.z);
		// The next salute is scheduled 0.2 seconds before this one's particles expire, so the
		// bursts overlap slightly.
		float waitTime = tmp_salute.GetComponent<ParticleSystem>().startLifetime - 0.2f;
		Initializer.WaitForProcedure(waitTime, repeate);
	}
	
	private Vector2 getRandomCoord () {
		float left = Initializer.instance.LeftScreenPos();
		float top = Initializer.instance.TopScreenPos();
		float x = UnityEngine.Random.Range(left + 50, left - 50 + Initializer.instance.GetWorldWidth());
		float y = UnityEngine.Random.Range(top - 50, left + 50 + Initializer.instance.GetWorldHeight() * 2 / 3);
		return new Vector2(x, y);
	}
}
