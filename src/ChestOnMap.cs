/*
 * World-map chest that decides whether it is visible from the player's progress and a
 * caller-supplied state, loads its reward data by a name-derived key, and handles taps on it. Init
 * must run first: it removes the root collider, switches visibility through changeActiveState, and
 * sets the sector, location, canTake and Data fields that tapping later reads. A tap reaches
 * Collided, which either collects the reward (saving it, showing an effect and fading the chest)
 * or asks MapManager for a can't-take bubble. Child sprites and labels are found by name and
 * cached the first time they are used.
 */
using UnityEngine;

public class ChestOnMap : MonoBehaviourExt
{
    private int sector;

    private int location;

    private bool isSpecial;

    /// <summary>
    /// Prefab loaded once from Resources and shared by all instances. Each chest instantiates its
    /// own copy as the fade overlay behind its picture.
    /// </summary>
    private static GameObject _chestFade;

    /// <summary>
    /// Set from Init's state argument; only when it is true does a tap grant the reward.
    /// </summary>
    public bool canTake;

    public bool _wasTaken;

    private ChestOnMapData Data;

    private GameObject _rewardShowContainer;

    private UISprite _rewardFade;

    private UISprite _rewardImage;

    private UISprite _rewardMonsterImage;

    private UILabel _rewardName;

    private UILabel _rewardTitle;

    private UILabel _rewardCount;

    private UISprite _Picture;

    private BoxCollider _coliderOnSprite;

    private GameObject _picturefade;

    private GameObject _ChestStars;

    private static GameObject chestFade
    {
        get
        {
            if (_chestFade == null)
            {
                _chestFade = (GameObject)Resources.Load("Prefabs/ChestFade");
            }
            return _chestFade;
        }
    }

    /// <summary>
    /// Removes any BoxCollider on the root. Hit testing uses the collider on the picture child
    /// instead, so taps are limited to the chest sprite.
    /// </summary>
    private void coliderToRemuve()
    {
        BoxCollider component = GetComponent<BoxCollider>();
        if (component != null)
        {
            Object.Destroy(component);
        }
    }

    private GameObject rewardShowContainer
    {
        get
        {
            if (_rewardShowContainer == null)
            {
                _rewardShowContainer = transform.Find("RewardContainer").gameObject;
            }
            return _rewardShowContainer;
        }
    }

    private UISprite rewardFade
    {
        get
        {
            if (_rewardFade == null)
            {
                _rewardFade = rewardShowContainer.transform.Find("Reward_fade").GetComponent<UISprite>();
            }
            return _rewardFade;
        }
    }

    private UISprite rewardImage
    {
        get
        {
            if (_rewardImage == null)
            {
                _rewardImage = rewardShowContainer.transform.Find("Reward_Image").GetComponent<UISprite>();
            }
            return _rewardImage;
        }
    }

    private UISprite rewardMonsterImage
    {
        get
        {
            if (_rewardMonsterImage == null)
            {
                _rewardMonsterImage = rewardShowContainer.transform.Find("Reward_MonsterImage").GetComponent<UISprite>();
            }
            return _rewardMonsterImage;
        }
    }

    private UILabel rewardName
    {
        get
        {
            if (_rewardName == null)
            {
                _rewardName = rewardShowContainer.transform.Find("Reward_Name").GetComponent<UILabel>();
            }
            return _rewardName;
        }
    }

    private UILabel rewardTitle
    {
        get
        {
            if (_rewardTitle == null)
            {
                _rewardTitle = rewardShowContainer.transform.Find("Reward_Title").GetComponent<UILabel>();
            }
            return _rewardTitle;
        }
    }

    private UILabel rewardCount
    {
        get
        {
            if (_rewardCount == null)
            {
                _rewardCount = rewardShowContainer.transform.Find("Reward_Count").GetComponent<UILabel>();
            }
            return _rewardCount;
        }
    }

    public UISprite Picture
    {
        get
        {
            if (_Picture == null)
            {
                _Picture = transform.Find("Back").GetComponent<UISprite>();
            }
            return _Picture;
        }
    }

    /// <summary>
    /// The first access adds a BoxCollider and a kinematic, gravity-free Rigidbody to the picture
    /// object and caches the collider. It reads _Picture directly after Picture has filled it.
    /// </summary>
    private BoxCollider coliderOnSprite
    {
        get
        {
            if (_coliderOnSprite == null)
            {
                Picture.gameObject.AddComponent<BoxCollider>();
                Picture.gameObject.AddComponent<Rigidbody>();
                _Picture.GetComponent<Rigidbody>().useGravity = false;
                _Picture.GetComponent<Rigidbody>().isKinematic = true;
                _coliderOnSprite = _Picture.GetComponent<BoxCollider>();
            }
            return _coliderOnSprite;
        }
    }

    private GameObject picturefade
    {
        get
        {
            if (_picturefade == null)
            {
                // Looks for an overlay instantiated earlier by Init, matched by Unity's default
                // "(Clone)" name. This lets a second Init reuse the existing overlay instead of
                // adding another.
                Transform transform = base.transform.Find("ChestFade(Clone)");
                if (transform != null)
                {
                    _picturefade = transform.gameObject;
                }
            }
            return _picturefade;
        }
    }

    public GameObject ChestStars
    {
        get
        {
            if (_ChestStars == null)
            {
                _ChestStars = transform.Find("chestStars").gameObject;
            }
            if (_ChestStars != null)
            {
                // Every access pushes the stars to local z = -2 so they stay in front of the chest
                // sprite.
                _ChestStars.transform.localPosition = new Vector3(_ChestStars.transform.localPosition.x, _ChestStars.transform.localPosition.y, -2f);
            }
            return _ChestStars;
        }
    }

    public void setPicAlpa(float num)
    {
        Picture.alpha = num;
    }

    /// <summary>
    /// Works out whether this chest's sector and location are within reach of the last opened
    /// level. If that level is not the last one in its location, the chest shows in the same
    /// location or in the next one. If it is the last, the chest shows in the next location or the
    /// one after that. A true state also forces it visible.
    /// </summary>
    public void Init(int SectorId, int LocationId, bool NotSpacial, bool state)
    {
        bool flag = false;
        MapLevelDataObscured lastOpenedLevel = UserDataStorage.GetLastOpenedLevel("Sector", "Level");
        MapLevelDataObscured mapLevelDataObscured = null;
        if (lastOpenedLevel != null)
        {
            mapLevelDataObscured = MapLevelDataObscured.GetLastLevelOnNextLocation(lastOpenedLevel);
            if (!lastOpenedLevel.IsLastLevelForLocation())
            {
                if (lastOpenedLevel.sector_id == SectorId && lastOpenedLevel.location_id == LocationId)
                {
                    flag = true;
                }
                else if (mapLevelDataObscured != null && mapLevelDataObscured.sector_id == SectorId && mapLevelDataObscured.location_id == LocationId)
                {
                    flag = true;
                }
            }
            else if (mapLevelDataObscured != null)
            {
                if (mapLevelDataObscured.sector_id == SectorId && mapLevelDataObscured.location_id == LocationId)
                {
                    flag = true;
                }
                else
                {
                    mapLevelDataObscured = MapLevelDataObscured.GetLastLevelOnNextLocation(mapLevelDataObscured);
                    if (mapLevelDataObscured != null && mapLevelDataObscured.sector_id == SectorId && mapLevelDataObscured.location_id == LocationId)
                    {
                        flag = true;
                    }
                }
            }
        }
        flag = flag || state;
        coliderToRemuve();
        if (flag)
        {
            changeActiveState(true);
            canTake = state;
            sector = SectorId;
            location = LocationId;
            isSpecial = !NotSpacial;
            // Builds the reward key from the second underscore-separated part of the object's
            // name, so the name must contain an underscore. For example, a special chest named
            // "Chest_3" in sector 2, location 4 gives "ChestOnMap_2_4_s_3"; a non-special one
            // would use "l" instead of "s".
            string text = base.name.Split('_')[1];
            string text2 = (!NotSpacial) ? "s" : "l";
            text = "ChestOnMap_" + SectorId + "_" + LocationId + "_" + text2 + "_" + text;
            _wasTaken = UserDataStorage.CheckMapRewardForTaken(text);
            if (!_wasTaken)
            {
                Data = ChestOnMapHelper.GetChestByName(text);
                // An untaken chest with no data registered under that key stays hidden.
                if (Data == null)
                {
                    changeActiveState(false);
                    return;
                }
                setBackImage();
                // This overrides the stars that changeActiveState(true) turned on: they stay on
                // only when the data names an effect and the chest can be taken now.
                ChestStars.SetActive(Data.showEffect != string.Empty && canTake);
                if (picturefade == null)
                {
                    _picturefade = Object.Instantiate<GameObject>(chestFade);
                    _picturefade.transform.parent = transform;
                    // The overlay sits 19 units behind Interface_2_Atlas pictures, which are also
                    // moved 1 unit forward, and 15 units behind pictures in any other atlas.
                    if (Picture.atlas == AtlasHandler.GetAtlasByString("Interface_2_Atlas"))
                    {
                        _picturefade.transform.position = Picture.transform.position + new Vector3(0f, 0f, 19f);
                        Picture.transform.position += new Vector3(0f, 0f, -1f);
                    }
                    else
                    {
                        _picturefade.transform.position = Picture.transform.position + new Vector3(0f, 0f, 15f);
                    }
                }
            }
            else
            {
                changeActiveState(false);
            }
        }
        else
        {
            changeActiveState(false);
        }
    }

    /// <summary>
    /// Falls back to Interface_2_Atlas when the current atlas has no sprite with the data's name,
    /// and adds a UIPanel to the object in that case. The picture is then resized so it keeps its
    /// previous height and the new sprite's aspect ratio. For example, with a previous height of
    /// 100 and a pixel-perfect size of 80×50, the ratio is 2 and the result is 160×100.
    /// </summary>
    private void setBackImage()
    {
        if (Picture.atlas.GetSprite(Data.imgType) == null)
        {
            Picture.atlas = AtlasHandler.GetAtlasByString("Interface_2_Atlas");
            gameObject.AddComponent<UIPanel>();
        }
        Picture.spriteName = Data.imgType;
        float y = Picture.transform.localScale.y;
        Picture.MakePixelPerfect();
        float num = y / Picture.transform.localScale.y;
        Picture.transform.localScale = new Vector3(Picture.transform.localScale.x * num, y, Picture.transform.localScale.z);
    }

    /// <summary>
    /// The collider and the stars switch at once. The overlay's visibility is appended to onOpened,
    /// so the callback is never null and the overlay changes only after any fade ends. Showing, or
    /// hiding with time 0, sets alpha immediately; hiding with a time above zero tweens alpha to 0
    /// with a cubic ease-in.
    /// </summary>
    private void changeActiveState(bool state, float time = 0f, Holoville.HOTween.Core.TweenDelegate.TweenCallback onOpened = null)
    {
        coliderOnSprite.enabled = state;
        ChestStars.SetActive(state);
        Holoville.HOTween.Core.TweenDelegate.TweenCallback tweenCallback = delegate
        {
            if (picturefade != null)
            {
                picturefade.SetActive(state);
            }
        };
        onOpened += tweenCallback;
        if (state)
        {
            Picture.alpha = 1f;
            onOpened();
        }
        else if (time == 0f)
        {
            Picture.alpha = 0f;
            onOpened();
        }
        else
        {
            Holoville.HOTween.HOTween.To(Picture, time, new Holoville.HOTween.TweenParms().Prop("alpha", 0).Ease(Holoville.HOTween.EaseType.EaseInCubic).OnComplete(onOpened));
        }
    }

    private void AnimateAndCollect()
    {
        if (canTake && !_wasTaken)
        {
            SoundManager.Play("int_reward");
            // The reward is marked as taken under its full name and saved right after being
            // applied, so a later Init of this chest finds it taken and hides it.
            UserDataStorage.SetMapRewardTaken(Data.fullName);
            if (Data._data.Type == LevelReward.RewardType.GEMS)
            {
                int num = Data._data.quantity;
                string quantity = num.ToString();
                // Gem rewards also report their quantity, as a string, through
                // JalviRo.changeGemsAddNew with the MAP_ITEMS reason.
                JalviRo.changeGemsAddNew(GemsCommitReasons.MAP_ITEMS, Data.fullName, string.Empty, quantity, string.Empty);
            }
            UserDataStorage.ApplyReward(Data._data, false);
            UserDataStorage.SaveCurrentUserData();
            // The reward effect starts 25 units nearer the camera than the chest, under the
            // chest's parent.
            Vector3 pPointWorldPos = transform.position - new Vector3(0f, 0f, 25f);
            MapRewardEffect.CreateRewardEffect(transform.parent, pPointWorldPos, Data._data);
            CleareElement();
            if (NewLevelWindow.ShouldShow())
            {
                NewLevelWindow.ShowNewLevel(delegate { });
            }
        }
        else
        {
            MapManager.instance.showCantTakeBubl(sector, location, isSpecial);
        }
    }

    /// <summary>
    /// The three known closed sprites switch to their open versions and fade out over 0.5 s; any
    /// other sprite is hidden at once. Setting _wasTaken and clearing canTake, plus the collider
    /// that changeActiveState disables, stop further taps from doing anything.
    /// </summary>
    private void CleareElement(Holoville.HOTween.Core.TweenDelegate.TweenCallback onOpen = null)
    {
        string text = "chest_";
        string text2 = "_open";
        float time = 0.5f;
        switch (Data.imgType)
        {
            case "chest_tree_lock":
                Picture.spriteName = text + "tree" + text2;
                break;
            case "chest_gold_small":
                Picture.spriteName = text + "gold" + text2;
                break;
            case "chest_diamond_small":
                Picture.spriteName = text + "diamond" + text2;
                break;
            default:
                time = 0f;
                break;
        }
        _wasTaken = true;
        canTake = false;
        changeActiveState(false, time, onOpen);
    }

    public bool Collided(Vector3 cur)
    {
        if (coliderOnSprite.enabled)
        {
            // The tap point is given the collider's own z, so only x and y decide a hit. A hit
            // always runs AnimateAndCollect, even when that only shows the can't-take bubble.
            Vector3 point = new Vector3(cur.x, cur.y, coliderOnSprite.bounds.center.z);
            if (coliderOnSprite.bounds.Contains(point))
            {
                AnimateAndCollect();
                return true;
            }
        }
        return false;
    }
}
