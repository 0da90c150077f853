/*
 * Owns the world-map screen: it collects the sector objects under this transform and splits them
 * into main, event, castle and guild lists, then lays out, enables and scrolls whichever list
 * MapNowAtSectorType selects. The warlord, aura, swords and wave sprites are shown only in the
 * main view, where they mark the player's next level. Switching views goes through
 * setNewSectorState, which updates each group's visibility, rebuilds the layout and bounds in
 * InitSectors, and fires tutorial triggers. UserLoaded must run before the map is treated as
 * started; a jump requested earlier is stored in sectorToSlideOnStart and replayed there. Static
 * helpers reach everything through the lazily found singleton.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using CodeStage.AntiCheat.ObscuredTypes;

public class MapManager : MonoBehaviourExt {
    private const float TWEEN_SLIDE_TIME = 0.2f;
    /// <summary>
    /// Direct children that carry a MapSector, in child order, filled in Awake; every sector list
    /// below is built from this list.
    /// </summary>
    private List<MapSector> _MapSectorChilds = new List<MapSector>();
    public SectorTypeEnum MapNowAtSectorType;
    public MapLevelDataObscured curent_level;

    public int current_castle_sector;
    public int current_event_sector;
    public int current_main_sector;
    public int current_guild_sector;

    /// <summary>
    /// Routes reads and writes to the index field of the active view, so each view keeps its own
    /// position; any type without its own case, including Sector, uses current_main_sector.
    /// </summary>
    public int current_sector
    {
        get
        {
            switch (MapNowAtSectorType)
            {
                case SectorTypeEnum.CastleSector:
                    return current_castle_sector;
                case SectorTypeEnum.EventSector:
                    return current_event_sector;
                case SectorTypeEnum.GuildSector:
                    return current_guild_sector;
                default:
                    return current_main_sector;
            }
        }
        set
        {
            switch (MapNowAtSectorType)
            {
                case SectorTypeEnum.CastleSector:
                    current_castle_sector = value;
                    break;
                case SectorTypeEnum.EventSector:
                    current_event_sector = value;
                    break;
                case SectorTypeEnum.GuildSector:
                    current_guild_sector = value;
                    break;
                default:
                    current_main_sector = value;
                    break;
            }
        }
    }
    public int prevSector;
    public bool wasFirstDrag;
    public bool warloardFinished;
    /// <summary>
    /// Assigned in Awake; the getter finds it by path under the map UI root only if it is read
    /// before Awake has run.
    /// </summary>
    private static MapManager _instance;
    public static MapManager instance {
        get {
            if (_instance == null) {
                _instance = Initializer.Map_UI_Root.transform.Find("Anchor/Panel/MapContainer").GetComponent<MapManager>();
            }
            return _instance;
        }
    }

    private BoxCollider _mapManagerCollider;
    public BoxCollider mapManagerCollider {
        get {
            if (_mapManagerCollider == null) {
                _mapManagerCollider = transform.Find("DragObject").GetComponent<BoxCollider>();
            }
            return _mapManagerCollider;
        }
    }

	public MapCameraDrag _drag;
	public MapCameraDrag drag{
		get{
			if (_drag == null){
				_drag = mapManagerCollider.GetComponent<MapCameraDrag>();
			}
			return _drag;
		}
	}

    private UIDraggablePanel _dragPanel;
    public UIDraggablePanel dragPanel {
        get {
            if (_dragPanel == null) {
                _dragPanel = GetComponent<UIDraggablePanel>();
            }
            return _dragPanel;
        }
    }

	private Transform _top_left_point;
	public Transform top_left_point{
		get{
			if (_top_left_point == null){
				_top_left_point = transform.Find("TopLeftPoint");
			}
			return _top_left_point;
		}
	}

    private MapColiderController _map_colider;
    public MapColiderController map_colider {
        get {
            if (_map_colider == null) {
                _map_colider = transform.GetComponent<MapColiderController>();
            }
            return _map_colider;
        }
    }

    private Transform _bottom_right_point;
    public Transform bottom_right_point {
        get {
            if (_bottom_right_point == null) {
                _bottom_right_point = transform.Find("BottomRightPoint");
            }
            return _bottom_right_point;
        }
    }

    private UISprite _Warlord_Img;
    private UISprite Warlord_Img {
        get {
            if (_Warlord_Img == null) {
                _Warlord_Img = transform.Find("WarlordContainer/Warlord_Img").GetComponent<UISprite>();
            }
            return _Warlord_Img;
        }
    }

    private UISprite _Aura_Img;
    private UISprite Aura_Img {
        get {
            if (_Aura_Img == null) {
                _Aura_Img = transform.Find("WarlordContainer/Aura_Img").GetComponent<UISprite>();
            }
            return _Aura_Img;
        }
    }

    private UISprite _Swords_Img;
    private UISprite Swords_Img {
        get {
            if (_Swords_Img == null) {
                _Swords_Img = transform.Find("WarlordContainer/Swords_Img").GetComponent<UISprite>();
            }
            return _Swords_Img;
        }
    }

    private GameObject _SwordWaves;
    private GameObject SwordWaves {
        get {
            if (_SwordWaves == null) {
                _SwordWaves = transform.Find("WarlordContainer/SwordWaves").gameObject;
            }
            return _SwordWaves;
        }
    }

    public List<MapSector> _CastleSectors;
    public List<MapSector> _GuildSectors;
    public List<MapSector> _EventSectors;
    public List<MapSector> _Sectors;
    public List<MapSector> _AllSectors;

    public Common.VoidDelegate onSectorsLoaded;
    public Common.VoidDelegate onSectorsInitializerLoaded;
    public bool initializerInited;
    public Common.VoidDelegate onEnableAction;

    /// <summary>
    /// Static, so it is shared across instances; it is true from the start of WarlordWalk until its
    /// tween completes.
    /// </summary>
    public static bool _warloardIsMoving = false;
    public static bool warloardIsMoving {
        get {
            return _warloardIsMoving;
        }
        set {
            _warloardIsMoving = value;
        }
    }
    public bool started;

    /// <summary>
    /// Sector index waiting to be shown once UserLoaded runs; -1 means no jump is pending.
    /// </summary>
    private int sectorToSlideOnStart = -1;
    void Awake() {
        _instance = this;
        InitMapSectorChilds();
    }

    /// <summary>
    /// Only immediate children are scanned, so a MapSector nested deeper is never placed in any
    /// list.
    /// </summary>
    void InitMapSectorChilds() {
        _MapSectorChilds = new List<MapSector>();
        for (int i = 0; i < transform.childCount; i++) {
            MapSector sector = transform.GetChild(i).GetComponent<MapSector>();
            if (sector != null) {
                _MapSectorChilds.Add(sector);
            }
        }
    }

    #region WARLORD WALK
    /// <summary>
    /// Both sprites are visible only when state is true, the warlord is not finished and the main
    /// view is active; any other view hides them, whatever state is passed.
    /// </summary>
    public void WarlordState(bool state) {
        if (Warlord_Img != null) {
            Warlord_Img.gameObject.SetActive(state && !warloardFinished && MapNowAtSectorType == SectorTypeEnum.Sector);
        }
        if (Aura_Img != null) {
            Aura_Img.gameObject.SetActive(state && !warloardFinished && MapNowAtSectorType == SectorTypeEnum.Sector);
        }
    }

    /// <summary>
    /// Both sprites start at 0.3 alpha and fade to full over one second together, since the aura
    /// copies the warlord's start value.
    /// </summary>
    public void WarloardAppear() {
        Warlord_Img.alpha = 0.3f;
        Aura_Img.alpha = Warlord_Img.alpha;
        float fade_dur = 1.0f;
        HOTween.To(Warlord_Img, fade_dur, new TweenParms().Prop("alpha", 1));
        HOTween.To(Aura_Img, fade_dur, new TweenParms().Prop("alpha", 1));
    }

    /// <summary>
    /// Returns zero unless the active list has at least two sectors; the Vector3 is implicitly
    /// narrowed to Vector2, dropping z.
    /// </summary>
    public Vector2 getWarloardPosition() {
        Vector3 warloardPosition = Vector3.zero;
        if (Sectors != null && Sectors.Count > 1) {
            warloardPosition = Warlord_Img.transform.position;
        }
        return warloardPosition;
    }

    /// <summary>
    /// Moves the warlord and aura linearly to walkToPosition over walkTime, keeping the warlord's
    /// current depth. Only the warlord tween carries the completion callback; it clears
    /// warloardIsMoving and then runs nextStep.
    /// </summary>
    public void WarlordWalk(Vector3 walkToPosition, float walkTime = 0.6f, bool faceToRight = true, TweenDelegate.TweenCallback nextStep = null, float enemy_shift = 0) {
        warloardIsMoving = true;
        TweenDelegate.TweenCallback loaded = delegate {
            warloardIsMoving = false;
        };

        // Combine puts the flag reset first, so nextStep already sees warloardIsMoving as false;
        // if nextStep is null, Combine returns just the reset delegate.
        nextStep = (TweenDelegate.TweenCallback) Delegate.Combine(loaded, nextStep);
        if (enemy_shift != 0) {
            // Only the sign of enemy_shift is kept; its size is replaced by half the warlord's
            // local x scale. For example, -5 with a scale of 120 gives -60, stopping the warlord
            // beside the target instead of on it.
            enemy_shift = Mathf.Sign(enemy_shift) * (Warlord_Img.transform.localScale.x / 2);

            walkToPosition += new Vector3(enemy_shift, 0, 0);
        }
        WarlordState(true);
        // faceToRight chooses between two fixed local rotations; the aura is left unrotated.
        if (faceToRight) {
            Warlord_Img.transform.localRotation = new Quaternion(0, 0, 0, 0);
        } else {
            Warlord_Img.transform.localRotation = new Quaternion(0, 180, 0, 0);
        }
        // The target z is forced to the warlord's own z so the tween does not change draw depth;
        // the aura tween uses the same target.
        walkToPosition = new Vector3(walkToPosition.x, walkToPosition.y, Warlord_Img.transform.position.z);
        HOTween.To(Aura_Img.transform, walkTime, new TweenParms().Prop("position", walkToPosition).Ease(EaseType.Linear));
        HOTween.To(Warlord_Img.transform, walkTime, new TweenParms().Prop("position", walkToPosition).Ease(EaseType.Linear).OnComplete(nextStep));
    }
    #endregion

    #region Sword Appear
    public void SwordsState(bool state) {
        if (Swords_Img != null) {
            Swords_Img.gameObject.SetActive(state && !warloardFinished && MapNowAtSectorType == SectorTypeEnum.Sector);
        }
    }

    public void wavesState(bool state) {
        if (SwordWaves != null) {
            SwordWaves.SetActive(state && !warloardFinished && MapNowAtSectorType == SectorTypeEnum.Sector);
        }
    }

    /// <summary>
    /// Fades the swords in to 0.72 alpha over 0.7 s with their looping scale turned off. On
    /// completion it turns the loop back on and places the waves half a sword height above the
    /// point.
    /// </summary>
    public void SwordsAppear(Vector3 appearPosition) {
        float fade_dur = 0.7f;
        // The delegate captures the appearPosition variable, not its value, so it sees the copy
        // whose z is reset to the swords' z below. The waves' z therefore works out to swords z
        // plus (-swords z - 1), which is -1.
        TweenDelegate.TweenCallback loaded = delegate {
            Swords_Img.GetComponent<ElementLoopScale>().enabled = true;
            if (SwordWaves != null) {
                SwordWaves.transform.position = appearPosition + new Vector3(0f, Swords_Img.transform.lossyScale.y / 2f, -appearPosition.z - 1f);
                wavesState(true);
            }
        };

        Swords_Img.alpha = 0;
        // The loop scaler is held off during the fade-in so it does not animate scale while alpha
        // rises; the completion delegate turns it back on.
        Swords_Img.GetComponent<ElementLoopScale>().enabled = false;
        appearPosition = new Vector3(appearPosition.x, appearPosition.y, Swords_Img.transform.position.z);
        Swords_Img.transform.position = appearPosition;
        SwordsState(true);
        HOTween.To(Swords_Img, fade_dur, new TweenParms().Prop("alpha", 0.72f).Ease(EaseType.EaseInCubic).OnComplete(loaded));
    }
    #endregion
    /// <summary>
    /// These getters rebuild only when their cached list is null or empty. InitSectorsArrays itself
    /// checks only the event and main lists, so an empty castle or guild list does not by itself
    /// force a rebuild.
    /// </summary>
    public List<MapSector> CastleSectors {
        get {
            if (_CastleSectors == null || _CastleSectors.Count == 0) {
                InitSectorsArrays();
            }
            return _CastleSectors;
        }
    }
    public List<MapSector> GuildSectors {
        get {
            if (_GuildSectors == null || _GuildSectors.Count == 0) {
                InitSectorsArrays();
            }
            return _GuildSectors;
        }
    }
    public List<MapSector> EventSectors {
        get {
            if (_EventSectors == null || _EventSectors.Count == 0) {
                InitSectorsArrays();
            }
            return _EventSectors;
        }
    }
    /// <summary>
    /// Calls InitSectorsArrays on every read, then returns the list for the active view; Sector and
    /// any unlisted type fall through to the main list.
    /// </summary>
    public List<MapSector> Sectors {
        get {
            InitSectorsArrays();
            switch (MapNowAtSectorType) {
                case SectorTypeEnum.CastleSector:
                    return CastleSectors;
                case SectorTypeEnum.EventSector:
                    return EventSectors;
                case SectorTypeEnum.GuildSector:
                    return GuildSectors;
                default:
                    return _Sectors;
            }
        }
    }
    /// <summary>
    /// Built once and cached in the order main, event, castle, guild; it is rebuilt only if the
    /// cached list is null or empty.
    /// </summary>
    public List<MapSector> AllSectors {
        get {
            if (_AllSectors == null || _AllSectors.Count == 0) {
                InitSectorsArrays();
                _AllSectors = new List<MapSector>();
                _AllSectors.AddRange(_Sectors);
                _AllSectors.AddRange(_EventSectors);
                _AllSectors.AddRange(_CastleSectors);
                _AllSectors.AddRange(_GuildSectors);
            }
            return _AllSectors;
        }
    }

    /// <summary>
    /// Rebuilds all four lists from the children whenever the event or main list is missing or
    /// empty. A scene with no unlocked event sector therefore meets the condition on every call and
    /// rebuilds each time Sectors is read. Locked sectors go into no list.
    /// </summary>
    private void InitSectorsArrays() {
        if (_EventSectors == null || _EventSectors.Count == 0 ||
                    _Sectors == null || _Sectors.Count == 0) {
            _Sectors = new List<MapSector>();
            _EventSectors = new List<MapSector>();
            _CastleSectors = new List<MapSector>();
            _GuildSectors = new List<MapSector>();
            // Holds the picture of the first main sector whose opening time is still in the
            // future, so it can be copied onto the sector marked isLastSector.
            string replacement_sprite_name = string.Empty;
            UIAtlas replacement_sprite_atlas = new UIAtlas();
            Quaternion replacement_sprite_rotation = new Quaternion();
            foreach (MapSector sec in _MapSectorChilds) {
                bool isEvents = !sec.sectorLocked && sec.currentSectorType == SectorTypeEnum.EventSector;
                bool isSectors = !sec.sectorLocked && sec.currentSectorType == SectorTypeEnum.Sector;
                bool isCastle = !sec.sectorLocked && sec.currentSectorType == SectorTypeEnum.CastleSector;
                bool isGuild = !sec.sectorLocked && sec.currentSectorType == SectorTypeEnum.GuildSector;

                if (isSectors) {
                    // A date-gated sector whose open time is still ahead of server time is left
                    // out of the main list, disabled, and flags the map for a later update.
                    if (sec.isOpenByDate && (Constants.new_sector_time_open_time - UserDataStorage.serverNowTime).Ticks > 0) {
                        if (string.IsNullOrEmpty(replacement_sprite_name)) {
                            Transform tr_to_replace_sprite = sec.transform.Find("Location_Pic");
                            replacement_sprite_name = tr_to_replace_sprite.GetComponent<UISprite>().spriteName;
                            replacement_sprite_atlas = tr_to_replace_sprite.GetComponent<UISprite>().atlas;
                            replacement_sprite_rotation = tr_to_replace_sprite.rotation;
                        }
                        UserDataStorage.NeedMapToUpdate = true;
                        sec.SetMapEnabled(false);
                    } else {
                        // The picture is copied only if a date-gated sector came earlier in child
                        // order; if the last sector comes first, replacement_sprite_name is still
                        // empty and nothing is copied.
                        if (sec.isLastSector && !string.IsNullOrEmpty(replacement_sprite_name)) {
                            Transform tr_with_replacement_sprite = sec.transform.Find("Location_Pic");
                            tr_with_replacement_sprite.GetComponent<UISprite>().spriteName = replacement_sprite_name;
                            tr_with_replacement_sprite.GetComponent<UISprite>().atlas = replacement_sprite_atlas;
                            tr_with_replacement_sprite.rotation = replacement_sprite_rotation;
                        }
                        _Sectors.Add(sec);
                    }
                }
                if (isEvents) {
                    _EventSectors.Add(sec);
                }
                if (isCastle) {
                    _CastleSectors.Add(sec);
                }
                if (isGuild) {
                    _GuildSectors.Add(sec);
                }
            }
            // Only the main list is sorted by sector_id; event, castle and guild lists keep child
            // order, which index-based layout and lookups depend on.
            _Sectors.Sort((x, y) => {
                return x.sector_id.CompareTo(y.sector_id);
            });
        }
    }

    /// <summary>
    /// Looks up a sector in all four lists by id and type string, comparing the type as an obscured
    /// string, and returns null when none matches; otherwise the sector data resolves the location
    /// by id and type.
    /// </summary>
    public static LocationData GetLocationByMapLevelData(MapLevelDataObscured map_level) {
        MapSector sec = instance.AllSectors.Find((MapSector obj) => {
            return (obj.Data.sector_id == (int)map_level.sector_id) && ((ObscuredString)obj.Data.sector_type == map_level.sector_type);
        });

        if (sec == null) {
            return null;
        }

        SectorData secD = sec.Data;
        return secD.GetLocationByIdAndType(map_level.location_id, map_level.type);
    }

    /// <summary>
    /// Uses the active view's index into the active list, so the index must be in range for that
    /// list.
    /// </summary>
    public void ChooseLatestLocation() {
        Sectors[current_sector].ChooseLatestLocation();
    }
    #region MAP_INIT/RESET
    /// <summary>
    /// Jumps to the first sector with location index 1, hides the warlord, swords and waves, and
    /// clears both flags. wasFirstDrag is cleared after the jump, so the next main-view ShowSector
    /// lines the map up again.
    /// </summary>
    public void ResetMap() {
        JumpToSector(0, 1);
        WarlordState(false);
        SwordsState(false);
        wavesState(false);
        warloardFinished = false;
        wasFirstDrag = false;
        drag.setDeltaToZero();
    }

    /// <summary>
    /// Only main and event sectors have their location contracts rebuilt; castle and guild sectors
    /// are skipped.
    /// </summary>
    public void ReinitMapLevelContracts() {
        InitSectorsArrays();
        foreach (MapSector sec in _Sectors) {
            sec.ReinitLocationContracts();
        }
        foreach (MapSector secE in _EventSectors) {
            secE.ReinitLocationContracts();
        }
    }

    #endregion


    //=== Sector Initializer
    public void RecieveInitializerInited() {
        // The guard makes the callback fire at most once. It fires here only if UserLoaded already
        // ran; otherwise UserLoaded fires it, so whichever call comes second triggers it.
        if (!initializerInited) {
            initializerInited = true;
            if (started && onSectorsInitializerLoaded != null) {
                onSectorsInitializerLoaded();
                onSectorsInitializerLoaded = null;
            }
        }
    }
    /// <summary>
    /// If the map object is inactive, the call is stored in onEnableAction and replayed from
    /// OnEnable. Outside the main view it returns after the tower updates, so started stays false
    /// and the load callbacks wait.
    /// </summary>
    public void UserLoaded() {
        if (!gameObject.activeSelf) {
            onEnableAction = UserLoaded;
            return;
        }
        onEnableAction = null;
        UserDataStorage.addCurrentTowerUpdates();
        if (MapNowAtSectorType != SectorTypeEnum.Sector) {
            return;
        }
        // Replays a jump that TweenToSectorOnStart requested before the map had started.
        if (sectorToSlideOnStart != -1) {
            JumpToSector(sectorToSlideOnStart, -1);
            checkWarloardState();
        }
        started = true;
        // Each callback is cleared after it runs, so each registration fires once.
        if (onSectorsLoaded != null) {
            onSectorsLoaded();
            onSectorsLoaded = null;
        }
        if (initializerInited && onSectorsInitializerLoaded != null) {
            onSectorsInitializerLoaded();
            onSectorsInitializerLoaded = null;
        }
        // The clip range keeps its x and height, moves y to 0, and takes its width from the world
        // width.
        if (Sectors != null) {
            Vector4 oldRange = mapManagerPanel.clipRange;
            float worldWidth = Initializer.instance.GetWorldWidth();
            mapManagerPanel.clipRange = new Vector4(oldRange.x,
                                                        0,
                                                        worldWidth,
                                                        oldRange.w);
        }
    }

    private UIPanel _mapManagerPanel;
    /// <summary>
    /// Lazily cached UI panel on this object; its clip range and refresh are used by UserLoaded and
    /// updatePanel.
    /// </summary>
    public UIPanel mapManagerPanel {
        get {
            if (_mapManagerPanel == null) {
                _mapManagerPanel = GetComponent<UIPanel>();
            }
            return _mapManagerPanel;
        }
    }

    public void RecheckWarlordPosition() {
        checkWarloardState();
    }

    /// <summary>
    /// The panel is briefly marked non-static so Refresh rebuilds its widgets, then marked static
    /// again so they are not rebuilt every frame.
    /// </summary>
    public void updatePanel() {
        mapManagerPanel.widgetsAreStatic = false;
        mapManagerPanel.Refresh();
        mapManagerPanel.widgetsAreStatic = true;
    }

    /// <summary>
    /// Places the warlord at the level after the last opened main level. Ids are 1-based, so sector
    /// 2, location 3 maps to indices 1 and 2.
    /// </summary>
    private void checkWarloardState() {

        MapLevelDataObscured lastLess =
            UserDataStorage.GetLastOpenedLevel(SectorTypeEnum.Sector.ToString(), LocationTypeEnum.Level.ToString());

        if (lastLess != null && MapNowAtSectorType == SectorTypeEnum.Sector) {
            MapLevelDataObscured nextLevel =
                MapLevelDataObscured.GetNextLevel(lastLess);
            // With no next level, the last opened one is used and the game is marked fully
            // completed.
            if (nextLevel == null) {
                nextLevel = lastLess;
                UserDataStorage.fullyCompleted = true;
            }
            curent_level = nextLevel;
            int sector_index = (int)nextLevel.sector_id - 1;
            int location_index = (int)nextLevel.location_id - 1;
            // The very first location (0, 0) and any out-of-range index hide the warlord, swords
            // and waves instead of positioning them. Right after a win the position is left as it
            // is.
            if (sector_index < Sectors.Count && !(sector_index == 0 &&
                    location_index == 0) &&
                    Sectors[sector_index].Locations.Count > location_index) {
                if (!FieldController.JustWon) {
                    Sectors[sector_index].Locations[location_index].inFightPosition(false);
                }
            } else {
                WarlordState(false);
                SwordsState(false);
                wavesState(false);
            }
        }
    }

    /// <summary>
    /// MakePixelPerfect resets the scale to the new sprite's native size; the correction restores
    /// the old height and scales the width by the same ratio. For example, old y 100 and new 50, x
    /// 40 gives a factor of 2, so x becomes 80 and y 100.
    /// </summary>
    public void WarloardPictureUpdate() {
        if (Warlord_Img != null) {
            MonsterData mon = UserDataStorage.GetMonsterByRealId(UserDataStorage.WarlordRealId);
            if (mon != null) {
                float oldScaleY = Warlord_Img.transform.localScale.y;
                Warlord_Img.atlas = AtlasHandler.GetSmallMonsterAtlas(mon.small_atlas_num);
                Warlord_Img.spriteName = mon.image;
                Warlord_Img.MakePixelPerfect();
                float scaleCorrection = oldScaleY / Warlord_Img.transform.localScale.y;
                Warlord_Img.transform.localScale = new Vector3(Warlord_Img.transform.localScale.x * scaleCorrection, oldScaleY, Warlord_Img.transform.localScale.z);
            }
        }
    }

    /// <summary>
    /// Runs the action UserLoaded left while the object was inactive; UserLoaded clears it again
    /// once it runs.
    /// </summary>
    public void OnEnable() {
        if (onEnableAction != null) {
            onEnableAction();
        }
    }

    #region SHOW MAP WINDOWS
    /// <summary>
    /// Sectors 1 to 4 map to their own sprite names; any other number falls back to the first.
    /// </summary>
    public static string GetMapSpriteBySecor(int sector) {
        switch (sector) {
            case 1:
                return "Map_1";
            case 2:
                return "Map_2";
            case 3:
                return "Map_3";
            case 4:
                return "Map_4";
            default:
                return "Map_1";
        }
    }

    /// <summary>
    /// Only enabling does work, by laying out the sectors; passing false does nothing.
    /// </summary>
    public static void SetMapEnabled(bool _enabled) {

        if (_enabled) {
            instance.InitSectors();
        }
    }
    public static bool isMuving = false;
    /// <summary>
    /// The drag collider is switched off and isMuving set while the camera slides to endXPos over
    /// one second, so dragging cannot fight the tween; both are restored on completion.
    /// </summary>
    public void MoveToPosionOnMap(float endXPos) {

        instance.mapManagerCollider.gameObject.SetActive(false);
        isMuving = true;
        Vector3 cameraCurVec = Initializer.Map_Camera.transform.position;
        cameraCurVec = new Vector3(endXPos, cameraCurVec.y, cameraCurVec.z);
        TweenDelegate.TweenCallback tweenCkb = delegate {
            instance.mapManagerCollider.gameObject.SetActive(true);
            isMuving = false;
        };

        HOTween.To(Initializer.Map_Camera.transform, 1f, new TweenParms().Prop("position", cameraCurVec).Ease(EaseType.EaseOutCubic).OnComplete(tweenCkb));
    }

    /// <summary>
    /// Shows a localized flying text next to the daily icon, then slides the camera to the icon's
    /// x.
    /// </summary>
    public void slideToDailyOnMap() {
        Transform trOfDaily = map_colider.currentDailyOnMap.gameObject.transform;
        Vector3 curPoint = trOfDaily.position;
        string text = Localization.instance.Get("#on_lock_daily_icon_string");
        TextField.MakeFlyingText(trOfDaily.parent, new Vector3(-43, 100, -20),
                text, Color.white, MapWindow.flyTextSize, "Komika Axis", 9);
        MoveToPosionOnMap(curPoint.x);
    }

    /// <summary>
    /// Same as the daily slide, but uses the castle sprite and a larger horizontal text offset.
    /// </summary>
    public void slideToCastleOnMap() {
        Transform trOfCastle = map_colider.currentCastleOnMap.CastleSprite.transform;
        Vector3 curPoint = trOfCastle.position;
        string text = Localization.instance.Get("#on_lock_castle_icon_string");
        TextField.MakeFlyingText(trOfCastle.parent, new Vector3(540, 0, -20),
                text, Color.white, MapWindow.flyTextSize, "Komika Axis", 9);
        MoveToPosionOnMap(curPoint.x);
    }

    /// <summary>
    /// Lays the active list's sectors out left to right, sizes the drag collider and sets the
    /// scroll bounds. Each sector is initialized with whether the previous one was finished, so the
    /// order of the list matters.
    /// </summary>
    private void InitSectors() {
        Vector2 startPos = new Vector2(0.0f, 0.0f);
        float shift_half = 0.0f;
        float full_width = 0.0f;
        bool lastWasFinished = true;
        int countfinished = 0;
        foreach (MapSector sector in Sectors) {
            sector.InitSector(false, lastWasFinished);
            lastWasFinished = sector.finishedSector;
            // The x scale of each sector's picture is used as its width.
            float half_width = sector.transform.Find("Location_Pic").transform.lossyScale.x / 2;
            // Sector 1 sits at 0 with no leading half width. Every later sector adds its own half
            // width to the cursor, after the previous one added its half width minus 1, so
            // neighbours overlap by one unit. With widths 100 and 80, the first sits at 0 and the
            // second at 89.
            if (sector.Data.sector_id != 1) {
                startPos += new Vector2(half_width, 0);
            }
            Vector3 newSectorPos = sector.transform.localPosition;
            newSectorPos = new Vector3(startPos.x, startPos.y, newSectorPos.z);
            sector.transform.localPosition = newSectorPos;

            shift_half = half_width - 1;
            startPos += new Vector2(shift_half, 0);
            full_width += half_width * 2;
            if (sector.finishedSector) {
                countfinished++;
            }
        }
        // Only the main view resizes the collider: width is the sum of full widths, and the center
        // is half that minus half the last shift. For widths 100 and 80 that is 180 wide, centered
        // at 90 - 19.5 = 70.5.
        if (MapNowAtSectorType == SectorTypeEnum.Sector) {
            mapManagerCollider.size = new Vector3(full_width,
                mapManagerCollider.size.y, mapManagerCollider.size.z);
            mapManagerCollider.center = new Vector3(full_width / 2 - shift_half / 2, mapManagerCollider.center.y, mapManagerCollider.center.z);
        }
        // The drag collider is turned off only in the event view.
        mapManagerCollider.gameObject.SetActive(MapNowAtSectorType != SectorTypeEnum.EventSector);
        map_colider.setCheckFadedState();
        updateSectorsElem();
        WarloardPictureUpdate();
        // Scroll bounds run from the first sector's left edge to the last sector's right edge,
        // each pushed out by BOUNDS_OFFSET; the active list must hold at least one sector.
        top_left_point.position = new Vector3(Sectors[0].transform.position.x - Sectors[0].transform.Find("Location_Pic").lossyScale.x / 2 - MapCameraDrag.BOUNDS_OFFSET,
                                              top_left_point.position.y, top_left_point.position.z);
        bottom_right_point.position = new Vector3(Sectors[Sectors.Count - 1].transform.position.x + Sectors[Sectors.Count - 1].transform.Find("Location_Pic").lossyScale.x / 2 + MapCameraDrag.BOUNDS_OFFSET,
                                                bottom_right_point.position.y, bottom_right_point.position.z);
        checkWarloardState();
        drag.updateArrows();
        updatePanel();
    }

    /// <summary>
    /// Enables each group only when it matches the active view. Main and event groups use their
    /// cached fields, and the guild group goes through its property.
    /// </summary>
    private void updateSectorsElem(bool change_state = false) {
        WindowScriptCore<MapWindow>.instance.changeEventPicture();
        foreach (MapSector sector in _Sectors) {
            sector.SetMapEnabled(MapNowAtSectorType == SectorTypeEnum.Sector);
        }
        foreach (MapSector secE in _EventSectors) {
            secE.SetMapEnabled(MapNowAtSectorType == SectorTypeEnum.EventSector);
        }
        foreach (MapSector secE in _CastleSectors) {
            secE.SetMapEnabled(MapNowAtSectorType == SectorTypeEnum.CastleSector);
        }
        foreach (MapSector secG in GuildSectors) {
            secG.SetMapEnabled(MapNowAtSectorType == SectorTypeEnum.GuildSector);
        }
        if (Warlord_Img != null && Swords_Img != null) {
            WarlordState(MapNowAtSectorType == SectorTypeEnum.Sector);
            SwordsState(MapNowAtSectorType == SectorTypeEnum.Sector);
            wavesState(MapNowAtSectorType == SectorTypeEnum.Sector);
            // Castle and guild views scroll to 0. The event view scrolls so its first sector's
            // left edge meets the screen's left and needs at least one event sector. The main view
            // scrolls only when change_state is set.
            if (MapNowAtSectorType == SectorTypeEnum.CastleSector ||
                MapNowAtSectorType == SectorTypeEnum.GuildSector) {
                drag.MoveToPosition(0);
            } else if (MapNowAtSectorType == SectorTypeEnum.EventSector) {
                float screenWidth = Initializer.instance.LeftScreenPos();
                float posToMove = screenWidth + _EventSectors[0].transform.Find("Location_Pic").transform.lossyScale.x / 2;
                drag.MoveToPosition(posToMove);
            } else if (change_state) {
                // Clearing wasFirstDrag before the jump makes ShowSector line the first sector up
                // again.
                wasFirstDrag = false;
                JumpToSector(current_sector);
            }
        }
    }

    /// <summary>
    /// Scrolls to a sector and location, records the index as current and pending, and publishes
    /// the sector data.
    /// </summary>
    private void ShowSector(int sec_index, int loc_index = -1) {

        // On the first show in the main view, the map is shifted so the first main sector's left
        // edge lines up with the screen's left edge.
        if (MapNowAtSectorType == SectorTypeEnum.Sector && !wasFirstDrag) {
            float screenWidth = Initializer.instance.LeftScreenPos();
            Transform tr_sector_2 = _Sectors[0].transform.Find("Location_Pic").transform;
            float posToMove = screenWidth - (tr_sector_2.position.x - tr_sector_2.transform.lossyScale.x / 2);
            drag.MoveToPosition(-posToMove);
            wasFirstDrag = true;
        }

        if (sec_index < Sectors.Count && MapNowAtSectorType == SectorTypeEnum.Sector) {
            float posToMove = Sectors[sec_index].transform.localPosition.x;
            // -1 means the sector's latest location that is not special, which can itself be -1
            // and skip the scroll.
            if (loc_index == -1) {
                loc_index = Sectors[sec_index].GetIndexLatestNotSpecialLocation();
            }
            if (loc_index != -1 && loc_index < Sectors[sec_index].Locations.Count) {
                float locShift = Sectors[sec_index].Locations[loc_index].transform.localPosition.x;
                // In the first sector, locations within 100 units of its origin cause no scroll.
                if (locShift > 100 || sec_index != 0) {
                    posToMove += locShift;
                    drag.MoveToPosition(posToMove);
                }
            }
        }
        // The localization key uses the 1-based sector number, so index 0 reads "#sector_1_name".
        WindowScriptCore<MapWindow>.instance.SetSectorName(Localization.instance.Get("#sector_" + (sec_index + 1) + "_name"));
        prevSector = current_sector;
        current_sector = sec_index;

        // The pending index is stored before clamping, so it can exceed the list. For example,
        // index 7 with 5 sectors stores 7, while current_sector becomes 4.
        sectorToSlideOnStart = current_sector;
        if (current_sector >= Sectors.Count) {
            current_sector = Sectors.Count - 1;
        }
        if (current_sector < 0) {
            current_sector = 0;
        }
        // Needs a non-empty active list, since the clamped index is then used to read its data.
        UserDataStorage.currentSector = Sectors[current_sector].Data;
    }

    /// <summary>
    /// Before UserLoaded has started the map, the index is only stored and replayed later. After
    /// that it jumps and rebuilds the layout immediately.
    /// </summary>
    public void TweenToSectorOnStart(int index) {
        if (started) {
            JumpToSector(index);
            InitSectors();
        } else {
            sectorToSlideOnStart = index;
        }
    }

    /// <summary>
    /// Castle view only. The index is clamped into range before every location in the current
    /// castle sector refreshes its collect state.
    /// </summary>
    public void UpdateLocationCollectState() {
        if (MapNowAtSectorType != SectorTypeEnum.CastleSector) {
            return;
        }

        if (current_sector >= Sectors.Count) {
            current_sector = Sectors.Count - 1;
        }
        if (current_sector < 0) {
            current_sector = 0;
        }
        foreach (MapLocation location in Sectors[current_sector].Locations) {
            location.setCollectState();
        }
    }

    /// <summary>
    /// Refreshes guild locations; every sector in the guild list is updated.
    /// </summary>
    public void updateCastleSector() {
        foreach (MapSector secG in GuildSectors) {
            secG.updateGuildLocations();
        }
    }

    /// <summary>
    /// Switches the active view. The type is set first because the buttons, clouds,
    /// updateSectorsElem and InitSectors all read it, and updateSectorsElem(true) runs before
    /// InitSectors lays the new list out.
    /// </summary>
    public void setNewSectorState(SectorTypeEnum newState) {
        // The close trigger fires whenever the map was in the castle view, even if newState is the
        // castle view again.
        if (MapNowAtSectorType == SectorTypeEnum.CastleSector) {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CASTLE_SECTOR_CLOSED);
        }
        MapNowAtSectorType = newState;
        MapWindow.checkButtonPanleState();
        WindowScriptCore<MapWindow>.instance.birdController.CloudFlightsState(MapNowAtSectorType != SectorTypeEnum.CastleSector);
        updateSectorsElem(true);
        InitSectors();
        switch (newState) {
            case (SectorTypeEnum.EventSector):
                break;
            // The rank-specific trigger name ends with the player level, for example
            // SECTOR_OPENED_WITH_RANK_5; each is fired only if such a custom trigger exists.
            case (SectorTypeEnum.Sector):
                string trigger = "SECTOR_OPENED";
                if (TutorialListener.HasCustomTrigger(trigger)) {
                    TutorialListener.GetTrigger(trigger);
                }
                trigger = "SECTOR_OPENED_WITH_RANK_" + UserDataStorage.Level;
                if (TutorialListener.HasCustomTrigger(trigger)) {
                    TutorialListener.GetTrigger(trigger);
                }
                break;
            case (SectorTypeEnum.CastleSector):
                TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.CASTLE_SECTOR_OPENED);
                UpdateLocationCollectState();
                break;
            case (SectorTypeEnum.GuildSector):
                updateCastleSector();
                setCurrentTowersName();
                setCurrentCollectState();
                setCurrentLockState();
                break;
            default:
                break;
        }
        // Any speech bubble clone under the map is hidden and destroyed on every switch.
        if (transform.Find("MapSpeechBubble(Clone)") != null) {
            transform.Find("MapSpeechBubble(Clone)").GetComponent<MapSpeechBubble>().HideNDestroy();
        }
        // Bounds are recomputed from the new list in every view but the event view; the list must
        // hold at least one sector.
        if (MapNowAtSectorType != SectorTypeEnum.EventSector) {
            top_left_point.position = new Vector3(Sectors[0].transform.position.x - Sectors[0].transform.Find("Location_Pic").lossyScale.x / 2 - MapCameraDrag.BOUNDS_OFFSET,
                                                  top_left_point.position.y, top_left_point.position.z);
            bottom_right_point.position = new Vector3(Sectors[Sectors.Count - 1].transform.position.x + Sectors[Sectors.Count - 1].transform.Find("Location_Pic").lossyScale.x / 2 + MapCameraDrag.BOUNDS_OFFSET,
                                                      bottom_right_point.position.y, bottom_right_point.position.z);
        }
    }

    public static void setCurrentTowersName() {
        foreach (GuildBuildingOnMap building in instance.map_colider.guildBuildings) {
            building.setNameWithLevel();
        }
    }
    public static void setCurrentCollectState() {
        foreach (GuildBuildingOnMap building in instance.map_colider.guildBuildings) {
            building.setTimeToCount();
        }
        instance.map_colider.currentGuildOnMap.setTimeToCount();
    }
    /// <summary>
    /// The player counts as in a guild only if they belong to one, it exists and is not locked, and
    /// the guild castle is initialized; the result drives each building's faded state.
    /// </summary>
    public static void setCurrentLockState() {
        bool isInGuild = JalviRo.AllGuildInfo.PlayerInGuild() &&
            JalviRo.AllGuildInfo.GetPlayerGuild(false) != null &&
            !JalviRo.AllGuildInfo.GetPlayerGuild(false).Locked && JalviRo.AllGuildInfo.GuildCastleInited;
        foreach (GuildBuildingOnMap building in instance.map_colider.guildBuildings) {
            building.setCheckFadedState(isInGuild);
        }
        instance.map_colider.currentGuildOnMap.setCheckFadedState(isInGuild);
    }

    /// <summary>
    /// The view switch and map window run inside the fade transition delegate, so they happen
    /// during the fade.
    /// </summary>
    public static void ShowMapSector(SectorTypeEnum sector_type) {
        Common.VoidDelegate switchW = delegate {
            instance.setNewSectorState(sector_type);
            WindowManager.ShowWindow(MapWindow.NAME);
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(switchW);
    }

    /// <summary>
    /// Updates the sector buttons before scrolling; ID and loc_id are 0-based indices.
    /// </summary>
    public void JumpToSector(int ID, int loc_id = -1) {
        checkSectorsButtons();
        ShowSector(ID, loc_id);
    }

    /// <summary>
    /// Inside the fade it closes open inventory windows and shows only the map. It then switches to
    /// the level's view and jumps to its sector. Ids in the level data are 1-based and are shifted
    /// down by one for indexing.
    /// </summary>
    public static void ShowLevelOnMap(MapLevelDataObscured lev) {
        Common.VoidDelegate switchW = delegate {
            if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() ||
            WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() ||
            WindowScriptCore<SellWindow>.IsInstantiatedAndShown()) {
                if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
                    WindowScriptCore<EvolveWindow>.instance.EmptyAll();
                    WindowScriptCore<EvolveWindow>.instance.HideEvolve(false, true);
                } else {
                    WindowScriptCore<BackPackWindow>.instance.OnClose(false);
                }
            }
            if (WindowScriptCore<TeamPanelWindow>.IsInstantiatedAndShown()) {
                WindowManager.HideWindow(WindowScriptCore<TeamPanelWindow>.NAME);
            }
            WindowManager.HideAllWindows(string.Empty);
            WindowManager.ShowWindow(MapWindow.NAME);
            // Unknown sector type strings fall back to the main view.
            switch ((string)lev.sector_type) {
                case "CastleSector":
                    instance.setNewSectorState(SectorTypeEnum.CastleSector);
                    break;
                case "EventSector":
                    instance.setNewSectorState(SectorTypeEnum.EventSector);
                    break;
                case "GuildSector":
                    instance.setNewSectorState(SectorTypeEnum.GuildSector);
                    break;
                default:
                    instance.setNewSectorState(SectorTypeEnum.Sector);
                    break;
            }
            instance.TweenToSectorOnStart((int)lev.sector_id - 1);
            // An unlocked level hides the map and opens level choice with level_id - 1 as the
            // level index. A locked one shows an arrow instead.
            if (MapLevelDataObscured.IsLevelUnlocked(lev)) {
                WindowManager.HideWindow(MapWindow.NAME);
                LocationData loc_d = instance.Sectors[(int)lev.sector_id - 1].getLocationById((int)lev.location_id, (string)lev.type).Data;
                loc_d.current_level_index = (int)lev.level_id - 1;
                ChooseLevelWindow.ShowChooseLevel(loc_d);
            } else {
                // Indices are clamped to the last sector and the last location, so sector 6,
                // location 9 with four sectors of which the last has five locations points at
                // indices 3 and 4.
                int sector_id = Mathf.Min((int)lev.sector_id - 1, instance.Sectors.Count - 1);
                int loc_id = Mathf.Min((int)lev.location_id - 1, instance.Sectors[sector_id].Locations.Count - 1);
                WindowScriptCore<MapWindow>.instance.ShowArrow(instance.Sectors[sector_id].Locations[loc_id].iconPosition, lev.sector_type == (ObscuredString)"EventSector");
            }
            if (instance.MapNowAtSectorType == SectorTypeEnum.EventSector) {
                WindowScriptCore<MapWindow>.instance.RemoveButton("CastleButton");
            }
            if (instance.MapNowAtSectorType == SectorTypeEnum.CastleSector) {
                WindowScriptCore<MapWindow>.instance.RemoveButton("EventButton");
            }
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(switchW);
    }

    /// <summary>
    /// The event view drops the castle button and the castle view drops the event button; other
    /// views leave both.
    /// </summary>
    public void checkSectorsButtons() {
        if (MapNowAtSectorType == SectorTypeEnum.EventSector) {
            WindowScriptCore<MapWindow>.instance.RemoveButton("CastleButton");
        }
        if (MapNowAtSectorType == SectorTypeEnum.CastleSector) {
            WindowScriptCore<MapWindow>.instance.RemoveButton("EventButton");
        }
    }

    #region Battle
    /// <summary>
    /// Switches the view first so Sectors resolves to the list for the level's sector type. It then
    /// picks the location, records it as current and starts the battle at the level's difficulty.
    /// </summary>
    public static void StartBattleOnLevel(MapLevelDataObscured lev) {
        switch ((string)lev.sector_type) {
            case "CastleSector":
                instance.setNewSectorState(SectorTypeEnum.CastleSector);
                break;
            case "EventSector":
                instance.setNewSectorState(SectorTypeEnum.EventSector);
                break;
            case "GuildSector":
                instance.setNewSectorState(SectorTypeEnum.GuildSector);
                break;
            default:
                instance.setNewSectorState(SectorTypeEnum.Sector);
                break;
        }
        LocationData loc_d = instance.Sectors[(int)lev.sector_id - 1].getLocationById((int)lev.location_id, (string)lev.type).Data;
        loc_d.current_level_index = (int)lev.level_id - 1;
        UserDataStorage.currentLocation = loc_d;
        if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
            if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
                WindowScriptCore<EvolveWindow>.instance.EmptyAll();
                WindowScriptCore<EvolveWindow>.instance.HideEvolve(true, true);
            } else {
                WindowScriptCore<BackPackWindow>.instance.OnCloseClick();
            }
        }

        WindowScriptCore<ChooseLevelWindow>.instance.LoadBattlefield(loc_d, lev.currentHard);
        if (instance.MapNowAtSectorType == SectorTypeEnum.EventSector) {
            WindowScriptCore<MapWindow>.instance.RemoveButton("CastleButton");
        }
        if (instance.MapNowAtSectorType == SectorTypeEnum.CastleSector) {
            WindowScriptCore<MapWindow>.instance.RemoveButton("EventButton");
        }
    }
    #endregion

    /// <summary>
    /// Returns to the main view inside the fade, jumps to the last main sector and hides the arrow.
    /// </summary>
    public static void ShowNoLevel() {
        Common.VoidDelegate switchW = delegate {
            if (WindowScriptCore<FuseWindow>.IsInstantiatedAndShown() ||
            WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown() ||
            WindowScriptCore<SellWindow>.IsInstantiatedAndShown()) {
                if (WindowScriptCore<EvolveWindow>.IsInstantiatedAndShown()) {
                    WindowScriptCore<EvolveWindow>.instance.EmptyAll();
                    WindowScriptCore<EvolveWindow>.instance.HideEvolve(true, true);
                } else {
                    WindowScriptCore<BackPackWindow>.instance.OnCloseClick();
                }
            }
            WindowManager.HideAllWindows(string.Empty);
            WindowManager.ShowWindow(MapWindow.NAME);
            instance.setNewSectorState(SectorTypeEnum.Sector);
            instance.TweenToSectorOnStart(instance.Sectors.Count - 1);
            WindowScriptCore<MapWindow>.instance.HideArrow();
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(switchW);
    }

    /// <summary>
    /// sectorId is 1-based and taken from the main list; values outside 1 to the list's count do
    /// nothing.
    /// </summary>
    public void showCantTakeBubl(int sectorId, int locationId, bool isSpecial) {
        string type = isSpecial ? LocationTypeEnum.Special.ToString() : LocationTypeEnum.Level.ToString();
        if (sectorId > 0 && sectorId <= _Sectors.Count) {
            MapLocation loc = _Sectors[sectorId - 1].Locations.Find(x => x.location_id == locationId && x.Data.type == type);
            loc.onUnavailableChestClick();
        }
    }

    /// <summary>
    /// location_id is 1-based, so Locations[location_id] is the next location in the same sector.
    /// For example, location 5 in a five-location sector moves to the first location of the next
    /// sector.
    /// </summary>
    public static LocationData GetNextActiveLocationOnMainSector(LocationData curMapLoc) {
        LocationData toReturn = null;
        if (curMapLoc != null && curMapLoc.sector_type == SectorTypeEnum.Sector.ToString() && instance._Sectors != null) {
            if (instance._Sectors[curMapLoc.sector_id - 1].Locations.Count > curMapLoc.location_id &&
                instance._Sectors[curMapLoc.sector_id - 1].Locations[curMapLoc.location_id].isUnlocked()) {
                toReturn = instance._Sectors[curMapLoc.sector_id - 1].Locations[curMapLoc.location_id].Data;
            } else if (instance._Sectors.Count > curMapLoc.sector_id &&
                instance._Sectors[curMapLoc.sector_id].Locations != null &&
                instance._Sectors[curMapLoc.sector_id].Locations.Count > 0 &&
                instance._Sectors[curMapLoc.sector_id].Locations[0].isUnlocked()) {
                toReturn = instance._Sectors[curMapLoc.sector_id].Locations[0].Data;
            }
            // A special result is replaced by the next sector's first location if that is
            // unlocked; otherwise there is no next location.
            if (toReturn != null && toReturn.type == LocationTypeEnum.Special.ToString()) {
                if (instance._Sectors.Count > curMapLoc.sector_id &&
                instance._Sectors[curMapLoc.sector_id].Locations != null &&
                instance._Sectors[curMapLoc.sector_id].Locations.Count > 0 &&
                instance._Sectors[curMapLoc.sector_id].Locations[0].isUnlocked()) {
                    toReturn = instance._Sectors[curMapLoc.sector_id].Locations[0].Data;
                } else {
                    toReturn = null;
                }
            }
        }
        return toReturn;
    }

    /// <summary>
    /// location_id &gt; 1 steps to index location_id - 2, the previous location. Location 1 steps
    /// to the last location of the previous sector.
    /// </summary>
    public static LocationData GetPrevActiveLocationOnMainSector(LocationData curMapLoc) {
        LocationData toReturn = null;
        if (curMapLoc != null && curMapLoc.sector_type == SectorTypeEnum.Sector.ToString() && instance._Sectors != null) {
            if (curMapLoc.location_id > 1) {
                toReturn = instance._Sectors[curMapLoc.sector_id - 1].Locations[curMapLoc.location_id - 2].Data;
            } else if (curMapLoc.sector_id > 1 &&
                instance._Sectors[curMapLoc.sector_id - 2].Locations != null) {
                toReturn = instance._Sectors[curMapLoc.sector_id - 2].Locations[instance._Sectors[curMapLoc.sector_id - 2].Locations.Count - 1].Data;
            }
            // Special locations are skipped by recursing from them. A result of sector 1, location
            // 1 is discarded, so the first location never counts as a previous location.
            if (toReturn != null && toReturn.type == LocationTypeEnum.Special.ToString()) {
                toReturn = GetPrevActiveLocationOnMainSector(toReturn);
            }
            if (toReturn != null && toReturn.sector_id == 1 && toReturn.location_id == 1) {
                toReturn = null;
            }
        }
        return toReturn;
    }
    #endregion
}
