/*
 * Shows a set and what it requires. ShowSet fills in the icon, title and description, plus up to
 * four requirement places, then stores the callback and opens the window. The places are laid out
 * by placesConvertion, keyed by required sets plus required monsters; sets fill the first places
 * and monsters the rest. A set place shows its icon, with a check when UserDataStorage reports
 * that set as actual. A monster place shows the monster, tinted dark on a grey pedestal when it is
 * not among the known backpack monsters. The Great button hides the window and runs the callback
 * once. Show and Hide fire the tutorial set-opened and set-closed triggers.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;

public class NewSetWindow : WindowScriptCore<NewSetWindow>
{
	#region UI

	private UISprite _icon;
	private UISprite icon
	{
		get
		{
			if (_icon == null)
			{
				_icon = transform.Find("SetIcon").GetComponent<UISprite>();
			}
			return _icon;
		}
	}
	private UILabel _title;
	private UILabel title
	{
		get
		{
			if (_title == null)
			{
				_title = transform.Find("Title_TF").GetComponent<UILabel>();
			}
			return _title;
		}
	}
	private UILabel _descr;
	private UILabel descr
	{
		get
		{
			if (_descr == null)
			{
				_descr = transform.Find("Descr_TF").GetComponent<UILabel>();
			}
			return _descr;
		}
	}
	private GameObject _greatButton;
	private GameObject greatButton
	{
		get
		{
			if (_greatButton == null)
			{
				_greatButton = transform.Find("OkButton").gameObject;
			}
			return _greatButton;
		}
	}

	private List<UISprite> _setIcons;
	/// <summary>
	/// Each list property calls InitArrays on first use, which fills all seven lists together.
	/// </summary>
	private List<UISprite> setIcons
	{
		get
		{
			if (_setIcons == null)
			{
				InitArrays();
			}
			return _setIcons;
		}
	}
	
	private List<UISprite> _checkIcons;
	private List<UISprite> checkIcons
	{
		get
		{
			if (_checkIcons == null)
			{
				InitArrays();
			}
			return _checkIcons;
		}
	}
	
	private List<UISprite> _postamentIcons;
	private List<UISprite> postamentIcons
	{
		get
		{
			if (_postamentIcons == null)
			{
				InitArrays();
			}
			return _postamentIcons;
		}
	}

	private List<Vector3> _normalSetPlacesPosition;
	private List<Vector3> normalSetPlacesPosition
	{
		get
		{
			if (_normalSetPlacesPosition == null)
			{
				InitArrays();
			}
			return _normalSetPlacesPosition;
		}
	}
	private List<Transform> _setPlaces;
	private List<Transform> setPlaces
	{
		get
		{
			if (_setPlaces == null)
			{
				InitArrays();
			}
			return _setPlaces;
		}
	}
	private List<Monster> _setMonsters;
	private List<Monster> setMonsters
	{
		get
		{
			if (_setMonsters == null)
			{
				InitArrays();
			}
			return _setMonsters;
		}
	}
	private List<RarityContainer> _rarityContainers;
	private List<RarityContainer> rarityContainers
	{
		get
		{
			if (_rarityContainers == null)
			{
				InitArrays();
			}
			return _rarityContainers;
		}
	}
	
	#endregion

	/// <summary>
	/// Maps a requirement count of 1 to 4 to the places used, each paired with a factor for that
	/// place's normal x position. Example: 3 requirements use places 0, 1 and 3 with factors 1, 0
	/// and 1, so place 1 sits at x 0 between the outer two. One requirement also uses place 1, at x
	/// 0. Any other count throws KeyNotFoundException at the lookup in InitSet.
	/// </summary>
	private Dictionary<int, List<KeyValuePair<int, float>>> placesConvertion = new Dictionary<int, List<KeyValuePair<int, float>>>()
	{
		{1,new List<KeyValuePair<int, float>>(){new KeyValuePair<int, float>(1,0f)}},
		{2,new List<KeyValuePair<int, float>>(){new KeyValuePair<int, float>(1,1f),new KeyValuePair<int, float>(2,1f)}},
		{3,new List<KeyValuePair<int, float>>(){new KeyValuePair<int, float>(0,1f),new KeyValuePair<int, float>(1,0f),new KeyValuePair<int, float>(3,1f)}},
        {4,new List<KeyValuePair<int, float>>(){new KeyValuePair<int, float>(0,1f),new KeyValuePair<int, float>(1,1f),new KeyValuePair<int, float>(2,1f),new KeyValuePair<int, float>(3,1f)}}
	};
	
	/// <summary>
	/// The content is filled in before the window opens, so it appears already populated.
	/// </summary>
	public void ShowSet(SetData setData, Common.VoidDelegate onComplete = null)
	{
		InitSet(setData);
		onHided = onComplete;
		WindowManager.ShowWindow(WindowScriptCore<NewSetWindow>.NAME);
	}
	
	private void Start()
	{
		ButtonEventListener.AddFunctionToButton(greatButton, OnGreatClicked);
	}

	/// <summary>
	/// Reads SetPlaces/SetPlace_1 to SetPlace_4 and keeps each place's parts at the same index. The
	/// place's initial local position is recorded too, and InitSet scales it later. The positions
	/// must therefore be read before any place is moved.
	/// </summary>
	private void InitArrays()
	{
		_setIcons = new List<UISprite>();
		_normalSetPlacesPosition = new List<Vector3>();
		_setPlaces = new List<Transform>();
		_setMonsters = new List<Monster>();
		_rarityContainers = new List<RarityContainer>();
		_checkIcons = new List<UISprite>();
		_postamentIcons = new List<UISprite>();
		for (int i = 1; i < 5; i++)
		{
			Transform place = transform.Find("SetPlaces/SetPlace_" + i);
			_normalSetPlacesPosition.Add(place.localPosition);
			_setPlaces.Add(place);
			_setIcons.Add(place.Find("SetImage").GetComponent<UISprite>());
			_postamentIcons.Add(place.Find("PlaceImg").GetComponent<UISprite>());
			_setMonsters.Add(place.Find("Monster").GetComponent<Monster>());
			_checkIcons.Add(place.Find("Check").GetComponent<UISprite>());
			_rarityContainers.Add(place.Find("RarityContainer").GetComponent<RarityContainer>());
		}
	}
	
	private void InitSet(SetData setData)
	{
		icon.spriteName = setData.icon;
		icon.MakePixelPerfect();
		// Scales the icon so its larger side ends at 105. A 210 by 140 local scale after
		// MakePixelPerfect gives scale 2 and ends at 105 by 70.
		float scale = Mathf.Max(icon.transform.localScale.x,icon.transform.localScale.y) / 105;
		icon.transform.localScale /= scale;

		title.text = setData.GetName();
		descr.text = setData.GetBigDescription();
		
		List<KeyValuePair<int, float>> convert = placesConvertion[setData.requiredSets.Count + setData.requiredMonsters.Count];
		// All four places are hidden first and their pedestals reset to white, so places and grey
		// pedestals from a set shown earlier do not carry over.
		for (int i = 0; i < setPlaces.Count; i++)
		{
			setPlaces[i].gameObject.SetActive(false);
			postamentIcons[i].color = Color.white;
		}
		for (int i = 0; i < convert.Count; i++)
		{
			setPlaces[convert[i].Key].gameObject.SetActive(true);
			setPlaces[convert[i].Key].localPosition = new Vector3(normalSetPlacesPosition[convert[i].Key].x * convert[i].Value, normalSetPlacesPosition[convert[i].Key].y, normalSetPlacesPosition[convert[i].Key].z);
			// Indices below requiredSets.Count are set places; the rest map to requiredMonsters at
			// i minus that count. With 1 set and 2 monsters, i = 0 is the set and i = 1 and 2 are
			// monsters 0 and 1.
			if (i < setData.requiredSets.Count)
			{
				setIcons[convert[i].Key].gameObject.SetActive(true);
				setIcons[convert[i].Key].spriteName = SetsDataHelper.GetSetById(setData.requiredSets[i]).icon;
				setIcons[convert[i].Key].MakePixelPerfect();
				scale = Mathf.Max(setIcons[convert[i].Key].transform.localScale.x,setIcons[convert[i].Key].transform.localScale.y) / 105;
				setIcons[convert[i].Key].transform.localScale /= scale;
				checkIcons[convert[i].Key].enabled = UserDataStorage.IsSetActual(setData.requiredSets[i]);
				setMonsters[convert[i].Key].gameObject.SetActive(false);
				rarityContainers[convert[i].Key].gameObject.SetActive(false);
			}
			else
			{
				setIcons[convert[i].Key].gameObject.SetActive(false);
				// A monster counts as available if its id appears at least once in
				// KnownBackpackMonsters.
				bool monsterAvailable = UserDataStorage.KnownBackpackMonsters.FindAll(delegate(ObscuredInt x) { return x == setData.requiredMonsters[i - setData.requiredSets.Count]; } ).Count > 0;
				MonsterData monsterData = MonsterDataHelper.GetMonsterDataById(setData.requiredMonsters[i - setData.requiredSets.Count], true);
				setMonsters[convert[i].Key].gameObject.SetActive(true);
				setMonsters[convert[i].Key].Data = monsterData;
				// An unavailable monster gets a dark tint and a grey pedestal, and its check stays
				// off.
				if (!monsterAvailable)
				{
					setMonsters[convert[i].Key].applyColorTint(new Color(0.35f,0.35f,0.35f));
					postamentIcons[convert[i].Key].color = Color.gray;
				}
				checkIcons[convert[i].Key].enabled = monsterAvailable;
				rarityContainers[convert[i].Key].SetMonsterData(monsterData);
			}
		}
	}

	/// <summary>
	/// The callback is cleared after it runs, so it fires once per ShowSet.
	/// </summary>
	private void OnGreatClicked()
	{
		WindowManager.HideWindow(WindowScriptCore<NewSetWindow>.NAME, true);
		if (onHided != null) onHided();
		onHided = null;
	}
    // added static fake for on great button clicked
    public static void FakeOnGreatClicked()
    {
        instance.OnGreatClicked();
    }

	private Common.VoidDelegate onHided;
	
	public override void Show()
	{
		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.SET_OPENED);
		base.Show();
	}
	
	/// <summary>
	/// The closed trigger fires after the base hide, while the opened trigger fires before the base
	/// show.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.SET_CLOSED);
	}
}
