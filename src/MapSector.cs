/*
 * Sets up one sector of the world map: it loads the sector data, initializes the MapLocation
 * children from it and fits the background picture and child positions to the screen. It also
 * controls the fog that covers a locked sector, along with its social buttons. Locations, the fog
 * and the bottom buttons are found under the sector's transform on first use and cached.
 * InitSector is the entry point: it toggles the fog, loads data, initializes each location, sets
 * finishedSector, then runs rescaleBG and checkStringState. setFogDisappear plays the reveal
 * animation, and the other methods pick, find or update locations over the sorted Locations list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class MapSector : MonoBehaviourExt
{
    /// <summary>
    /// Each flag turns false once the matching child lookup fails, so its getter stops searching
    /// the hierarchy on later calls.
    /// </summary>
    private bool FogEnable = true;
    private bool FacebookEnable = true;
    private bool OKEnable = true;
    private bool TwitterEnable = true;
    private bool WikiEnable = true;
    private bool LockDescrEnable = true;
    public bool isOpenByDate;
    public bool isLastSector;
    public int sector_id;
    public SectorTypeEnum currentSectorType;
    public bool sectorLocked = false;
    public bool finishedSector = false;
    public SectorData Data;
    public bool SectorInited;

    private string guildHomeTitle = string.Empty;
    public UILabel GuildHomeName;

    /// <summary>
    /// Cache behind Locations, filled from the direct children that carry a MapLocation.
    /// </summary>
    public List<MapLocation> _Locations = null;
    public List<MapLocation> Locations
    {
        get
        {
            // A null or empty list triggers a new scan, so a sector with no MapLocation child
            // rescans on every access.
            if (this._Locations == null || this._Locations.Count == 0)
            {
                this._Locations = new List<MapLocation>();
                for (int i = 0; i < this.transform.childCount; i++)
                {
                    if (this.transform.GetChild(i).GetComponent<MapLocation>() != null)
                        this._Locations.Add(this.transform.GetChild(i).GetComponent<MapLocation>());
                }
                // Regular locations come first, then pve, then special, each group by ascending
                // location_id. For example, regular ids 3 and 1, pve 2 and special 0 sort to 1, 3,
                // 2, 0.
                this._Locations.Sort((x, y) =>
                {
                    if ((x.specialLocation || x.pveLocation) && !(y.specialLocation || y.pveLocation))
                        return 1;
                    if ((y.specialLocation || y.pveLocation) && !(x.specialLocation || x.pveLocation))
                        return -1;

                    if ((x.specialLocation) && y.pveLocation)
                        return 1;
                    if ((y.specialLocation) && x.pveLocation)
                        return -1;

                    return x.location_id - y.location_id;
                });
            }
            return this._Locations;
        }
    }

    /// <summary>
    /// Refreshes the level data contracts of every location, building the list first if needed.
    /// </summary>
    public void ReinitLocationContracts()
    {
        foreach (var location in this.Locations)
        {
            location.ReinitMapLevelDataContracts();
        }
    }

    /// <summary>
    /// Returns the highest index in sorted order whose location is finished and not of type
    /// "Special", or -1 if there is none. With finished flags true, true, false on three regular
    /// locations it returns 1.
    /// </summary>
    public int GetIndexLatestNotSpecialLocation()
    {
        int idx = -1;
        for (int i = 0; i < this.Locations.Count; i++)
        {
            if (this.Locations[i].FinishedLocation && this.Locations[i].Data.type != "Special")
                idx = i;
        }

        return idx;
    }

    /// <summary>
    /// Prefers the first available, unfinished Special location, then the first available,
    /// unfinished one of any type, and otherwise clicks the last location. The list must hold at
    /// least one location.
    /// </summary>
    public void ChooseLatestLocation()
    {
        for (int i = 0; i < this.Locations.Count; i++)
        {
            if (this.Locations[i].AvailableLocation && !this.Locations[i].FinishedLocation && this.Locations[i].Data.type == "Special")
            {
                this.Locations[i].FakeClick();
                return;
            }
        }
        for (int i = 0; i < this.Locations.Count; i++)
        {
            if (this.Locations[i].AvailableLocation && !this.Locations[i].FinishedLocation)
            {
                this.Locations[i].FakeClick();
                return;
            }
        }
        this.Locations[this.Locations.Count - 1].FakeClick();
    }

    /// <summary>
    /// Loads only when no data is held or the data has sector_id 0. The XML name is the sector
    /// type's enum name, and castle sectors pass true as the last argument.
    /// </summary>
    public void LoadSectorDataFromXml()
    {
        if (this.Data == null || Data.sector_id == 0)
        {
            string xmlFile = currentSectorType.ToString();
            this.Data = SectorsDataHelper.GetSectorDataFromXml(sector_id, xmlFile, currentSectorType == SectorTypeEnum.CastleSector);
        }
    }

    private GameObject _MapFog = null;
    /// <summary>
    /// The lazy lookups below share one pattern: find the child by path once, cache it, and clear
    /// the enable flag when it is missing.
    /// </summary>
    private GameObject MapFog
    {
        get
        {
            if (this._MapFog == null && FogEnable)
            {
                Transform tr = this.transform.Find("MapFog");
                if (tr != null)
                {
                    this._MapFog = tr.gameObject;
                }
                else
                {
                    FogEnable = false;
                }
            }
            return this._MapFog;
        }
    }

    private GameObject _FacebookButton = null;
    private GameObject FacebookButton
    {
        get
        {
            if (this._FacebookButton == null && FacebookEnable)
            {
                Transform tr = this.transform.Find("BottomButtonContainer/FacebookButton");
                if (tr != null)
                {
                    this._FacebookButton = tr.gameObject;
                }
                else
                {
                    FacebookEnable = false;
                }
            }
            return this._FacebookButton;
        }
    }

    private GameObject _OKButton = null;
    private GameObject OKButton
    {
        get
        {
            if (this._OKButton == null && OKEnable)
            {
                Transform tr = this.transform.Find("BottomButtonContainer/OKButton");
                if (tr != null)
                {
                    this._OKButton = tr.gameObject;
                }
                else
                {
                    OKEnable = false;
                }
            }
            return this._OKButton;
        }
    }

    private GameObject _RBKButton = null;
    private GameObject RBKButton
    {
        get
        {
            if (this._RBKButton == null && OKEnable)
            {
                Transform tr = this.transform.Find("BottomButtonContainer/RBKButton");
                if (tr != null)
                {
                    this._RBKButton = tr.gameObject;
                }
                else
                {
                    OKEnable = false;
                }
            }
            return this._RBKButton;
        }
    }

    private GameObject _TwitterButton = null;
    private GameObject TwitterButton
    {
        get
        {
            if (this._TwitterButton == null && TwitterEnable)
            {
                Transform tr = this.transform.Find("BottomButtonContainer/TwitterButton");
                if (tr != null)
                {
                    this._TwitterButton = tr.gameObject;
                }
                else
                {
                    TwitterEnable = false;
                }
            }
            return this._TwitterButton;
        }
    }

    private GameObject _WikiButton = null;
    private GameObject WikiButton
    {
        get
        {
            if (this._WikiButton == null && WikiEnable)
            {
                Transform tr = this.transform.Find("BottomButtonContainer/WikiButton");
                if (tr != null)
                {
                    this._WikiButton = tr.gameObject;
                }
                else
                {
                    WikiEnable = false;
                }
            }
            return this._WikiButton;
        }
    }

    private UILabel _Location_locked_descr = null;
    private UILabel Location_locked_descr
    {
        get
        {
            if (this._Location_locked_descr == null && LockDescrEnable)
            {
                Transform tr = this.transform.Find("BottomButtonContainer/Location_locked_descr");
                if (tr != null)
                {
                    this._Location_locked_descr = tr.GetComponent<UILabel>();
                }
                else
                {
                    LockDescrEnable = false;
                }
            }
            return this._Location_locked_descr;
        }
    }

    private void onWikikButtonClick()
    {
        MyUtil.OpenUrlFunction(Constants.WIKI_PAGE);
    }

    private void onFacebookButtonClick()
    {
        MyUtil.OpenUrlFunction(Constants.FACEBOOK_GROUP);
    }

    private void onTwitterButtonClick()
    {
        MyUtil.OpenUrlFunction(Constants.TWITTER_GROUP);
    }

    private void onOKButtonClick()
    {
        MyUtil.OpenUrlFunction(Constants.OK_GROUP);
    }

    public void updateGuildLocations()
    {
        // Runs only for guild sectors that have a name label, after the user and the guild castle
        // info are loaded.
        if (currentSectorType == SectorTypeEnum.GuildSector && GuildHomeName != null 
            && UserDataStorage.User_Loaded && JalviRo.AllGuildInfo != null && JalviRo.AllGuildInfo.GuildCastleInited)
        {
            // The localized title is fetched once and reused; %name% and %val% are then replaced
            // with the player's guild name and level.
            if (string.IsNullOrEmpty(guildHomeTitle))
            {
                guildHomeTitle = Localization.instance.Get("#guild_sector_guild_hall_title");
            }
            string guildLvl = JalviRo.AllGuildInfo.getPlayerGuildLvl();
            string guildName = JalviRo.AllGuildInfo.getPlayerGuildName();
            string due_title = guildHomeTitle.Replace("%name%", guildName);
            due_title = due_title.Replace("%val%", (guildLvl));
            GuildHomeName.text = due_title;

            foreach (var location in Locations)
            {
                location.updateLocationName();
            }
        }
    }

    /// <summary>
    /// prevFinished lifts the fog at once; otherwise it is lifted later if any "Level" location
    /// turns out to be available.
    /// </summary>
    public void InitSector(bool onlyDataLoading = false, bool prevFinished = false)
    {
        setFogState(true);

        if (prevFinished)
        {
            setFogState(false);
        }

        SectorInited = true;

        LoadSectorDataFromXml();

        // All four social buttons are registered only when the Facebook button exists.
        if (this.FacebookButton != null)
        {
            ButtonEventListener.AddFunctionToButton(WikiButton, onWikikButtonClick);
            ButtonEventListener.AddFunctionToButton(FacebookButton, onFacebookButtonClick);
            ButtonEventListener.AddFunctionToButton(TwitterButton, onTwitterButtonClick);
            ButtonEventListener.AddFunctionToButton(OKButton, onOKButtonClick);
        }

        int levels_count = 0;
        int levels_finished = 0;
        for (int i = 0; i < this.Locations.Count; i++)
        {
            MapLocation curLoc = this.Locations[i];

            LocationData currentData = null;
            // A location not yet initialized is added once to
            // MapColiderController.currentLocations and takes its data from the sector table for
            // its kind: regular, special or pve. An initialized location reuses its own Data.
            if (curLoc.LocationInited() == false)//if not inited assumes data exists
            {
                if (!MapColiderController.currentLocations.Contains(curLoc))
                {
                    MapColiderController.currentLocations.Add(curLoc);
                }
                if (!this.Locations[i].specialLocation && !this.Locations[i].pveLocation)
                {
                    currentData = this.Data.GetLocation(this.Locations[i].location_id);
                }
                else
                {
                    if (!this.Locations[i].pveLocation)
                    {
                        currentData = this.Data.GetSpecialLocation(this.Locations[i].location_id);
                    }
                    else
                    {
                        currentData = this.Data.GetPVELocation(this.Locations[i].location_id);
                    }
                }
            }
            else
            {
                currentData = curLoc.Data;
            }

            // Locations with no data entry are disabled but stay in the list.
            if (currentData != null)
            {
                this.Locations[i].InitLocation(currentData, onlyDataLoading);
                if (onlyDataLoading)
                {
                    this.Locations[i].InitLevels();
                }
            }
            else
            {
                this.Locations[i].SetEnbled(false);
            }

            // Only "Level" locations count toward completion and can lift the fog.
            if (this.Locations[i].Data != null && this.Locations[i].Data.type == "Level")
            {
                if (this.Locations[i].AvailableLocation)
                {
                    setFogState(false);
                }
                levels_count++;
                if (this.Locations[i].FinishedLocation)
                {
                    levels_finished++;
                }
            }
        }

        // With no "Level" locations both counters are 0, so the sector counts as finished.
        if (levels_finished == levels_count)
        {
            this.finishedSector = true;
        }
        else
        {
            this.finishedSector = false;
        }

        rescaleBG();

        checkStringState();
    }

    public void HideTweened(float time = 0.2f)
    {
        for (int i = 0; i < Locations.Count; i++)
        {
            Locations[i].HideTweened(time);
        }
    }

    /// <summary>
    /// The flag lets rescaleBG run once per instance, because each run multiplies the current
    /// scales and positions again.
    /// </summary>
    private bool WasScaled = false;
    public void rescaleBG()
    {
        if (WasScaled) return;
        WasScaled = true;

        float target_height = Initializer.instance.GetWorldHeight();
        target_height -= 95.0f;//сверху кнопочки и прочее

        Transform Location_Pic = transform.Find("Location_Pic");
        // scale maps the picture's current height to the usable height. For a world height of 768
        // the target is 673, and a picture y scale of 500 gives about 1.35.
        float scale = target_height / Location_Pic.localScale.y;


        // Non-event sectors shift the picture to x 0 and 10 units down; xShift is the x offset undone
        // on every other child.
        float yShift = -10.0f;
        float xShift = 0f;
        if (Location_Pic.transform.localPosition.x != 0)
        {
            xShift = -Location_Pic.transform.localPosition.x;
        }

        float targetScreenWidth = Initializer.instance.GetWorldWidth();

        

        // scale2 keeps the height factor, and outside event sectors scale stays equal to it. Event
        // sectors replace scale with the width factor so the picture fills the screen width, and
        // leave its position alone.
        float scale2 = scale;
        if (currentSectorType==SectorTypeEnum.EventSector)
        {
            scale = targetScreenWidth / Location_Pic.localScale.x;
            Location_Pic.localScale = new Vector3(Location_Pic.localScale.x * scale, Location_Pic.localScale.y * scale2, Location_Pic.localScale.z);

            xShift = 0f;
            yShift = 0;
        }
        else
        {
            // The picture is moved before scaling, and every later mapping reads this shifted
            // position.
            Location_Pic.localPosition += new Vector3(xShift, yShift, 0);
            Location_Pic.localScale = new Vector3(Location_Pic.localScale.x * scale, Location_Pic.localScale.y * scale, Location_Pic.localScale.z);
        }
        
        
        Transform Location_fade = transform.Find("Location_fade");
        if (Location_fade != null)//у камелота нету затемнения
        {
            // The fade is 7/5 as wide as the picture and sits 2 units lower on z.
            float x_scale = Location_Pic.localScale.x;
            Location_fade.localScale = new Vector3(x_scale * 7f / 5f, Location_fade.localScale.y, Location_fade.localScale.z);
            Location_fade.localPosition = Location_Pic.localPosition + new Vector3(0, 0, -2f);
        }
        foreach (var location in this.Locations)
        {
            // Castle locations scale size and position linearly, x by scale and y by scale2.
            if (currentSectorType == SectorTypeEnum.CastleSector)
            {
                location.transform.localScale = new Vector3(location.transform.localScale.x * scale, location.transform.localScale.y * scale2, location.transform.localScale.z);
                location.transform.localPosition = new Vector3((location.transform.localPosition.x + xShift) * scale, (location.transform.localPosition.y) * (scale2), location.transform.localPosition.z);
            }
            else
            {
                // Other locations keep the sign of y and scale its distance above the picture's y.
                // With y 110, picture y -10 and scale2 1.2, the new y is (110 + 10) × 1.2 − 10 =
                // 134.
                location.transform.localPosition = new Vector3((location.transform.localPosition.x + xShift) * scale, Mathf.Sign(location.transform.localPosition.y) * ((Mathf.Abs(location.transform.localPosition.y) - Location_Pic.localPosition.y) * scale2 + Location_Pic.localPosition.y), location.transform.localPosition.z);
            }
            location.RescaleMarks(scale);
        }

        Transform LevelRewards = transform.Find("LevelRewards");
        if (LevelRewards != null)
        {
            LevelRewards.localScale = new Vector3(LevelRewards.localScale.x * scale, LevelRewards.localScale.y * scale2, LevelRewards.localScale.z);
            // Here the x shift is added after scaling, not before as for locations.
            LevelRewards.localPosition = new Vector3((LevelRewards.localPosition.x) * scale + xShift, LevelRewards.localPosition.y * scale2, LevelRewards.localPosition.z);
        }

        // Remaining children, except those whose names contain the listed parts, use the same
        // mirrored mapping with scale and scale2 swapped; outside event sectors the two are equal.
        for (int i = transform.childCount - 1; i > -1; i--)
        {
            if (!transform.GetChild(i).name.Contains("Map")
                && !transform.GetChild(i).name.Contains("Location_Pic")
                && !transform.GetChild(i).name.Contains("Location_fade")
                && !transform.GetChild(i).name.Contains("LevelRewards")
                && !transform.GetChild(i).name.Contains("Castle")
                && !transform.GetChild(i).name.Contains("GuildBuildings"))
            transform.GetChild(i).localPosition = new Vector3(((transform.GetChild(i).localPosition.x +xShift) * scale2), Mathf.Sign(transform.GetChild(i).localPosition.y) * ((Mathf.Abs(transform.GetChild(i).localPosition.y) - Location_Pic.localPosition.y) * scale + Location_Pic.localPosition.y), transform.GetChild(i).localPosition.z);
        }

        // Guild sectors must have a GuildBuildings child; its children get the same mapping.
        if (currentSectorType == SectorTypeEnum.GuildSector)
        {
            Transform Buildings = transform.Find("GuildBuildings");
            for (int i = Buildings.childCount - 1; i > -1; i--)
            {
                Buildings.GetChild(i).localPosition = new Vector3(((Buildings.GetChild(i).localPosition.x + xShift) * scale2), Mathf.Sign(Buildings.GetChild(i).localPosition.y) * ((Mathf.Abs(Buildings.GetChild(i).localPosition.y) - Location_Pic.localPosition.y) * scale + Location_Pic.localPosition.y), Buildings.GetChild(i).localPosition.z);
            }
        }
    }

    public void checkStringState()
    {
        if (this.Location_locked_descr != null)
        {
            // A difference of zero or less means the opening time has been reached, which picks
            // the plain coming-soon text; otherwise the text with a date is shown.
            TimeSpan diff = Constants.new_sector_time_open_time - UserDataStorage.serverNowTime;
            bool curTimeIsLesserThenDelta = diff.Ticks <= 0;

            Location_locked_descr.text = curTimeIsLesserThenDelta ? Localization.instance.Get("#coming_soon_island_descr") : Localization.instance.Get("#coming_soon_island_date_descr");
        }
    }

    /// <summary>
    /// The social buttons, the lock description and the Location_locked child are shown exactly
    /// when the fog is hidden. This happens only if the Facebook button exists, and Location_locked
    /// must then exist.
    /// </summary>
    public void setFogState(bool state)
    {
        if (this.MapFog != null)
        {
            this.MapFog.SetActive(state);
            if (this.FacebookEnable && this.FacebookButton != null)
            {
                FacebookButton.SetActive(!state);
                TwitterButton.SetActive(!state);

                OKButton.SetActive(!state);
                RBKButton.SetActive(!state);

                if (Location_locked_descr != null)
                {
                    Location_locked_descr.gameObject.SetActive(!state);
                }
                transform.Find("Location_locked").gameObject.SetActive(!state);
            }
        }
    }
    /// <summary>
    /// Without fog, the callback runs at once. With fog, the map collider and the swords, waves and
    /// warlord markers are turned off and the camera pans 650 units right over 1 s. The fog panel
    /// then fades to alpha 0 over 1.5 s and the camera pans back over 1 s. Finally FogDis runs with
    /// the collider re-enable appended.
    /// </summary>
    public void setFogDisappear(Holoville.HOTween.Core.TweenDelegate.TweenCallback FogDis)
    {
        if (this.MapFog != null)
        {
            setFogState(true);

            //Disable collider
            MapManager.instance.mapManagerCollider.gameObject.SetActive(false);
            //Hide grey sword
            MapManager.instance.SwordsState(false);
            MapManager.instance.wavesState(false);
            MapManager.instance.WarlordState(false);
            Vector3 startPos = Initializer.Map_Camera.transform.position;

            Holoville.HOTween.Core.TweenDelegate.TweenCallback reenableCollider = () =>
            {
                MapManager.instance.mapManagerCollider.gameObject.SetActive(true);
            };
            // Appending works even if FogDis is null, and the collider comes back only after the
            // whole sequence.
            FogDis += reenableCollider;

            Holoville.HOTween.Core.TweenDelegate.TweenCallback MoveBack = () =>
            {
                HOTween.To(Initializer.Map_Camera.transform, 1f, new TweenParms().Prop("position", startPos).Ease(EaseType.EaseOutCubic).OnComplete(FogDis));
            };

            Holoville.HOTween.Core.TweenDelegate.TweenCallback callback = () =>
            {
                // The fog is faded, not deactivated, so its GameObject stays active at alpha 0.
                HOTween.To(MapFog.GetComponent<UIPanel>(), 1.5f, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseOutCubic).OnComplete(MoveBack));
            };

            HOTween.To(Initializer.Map_Camera.transform, 1f, new TweenParms().Prop("position", startPos + new Vector3(650, 0, 0)).Ease(EaseType.EaseOutCubic).OnComplete(callback));
        }
        else
        {
            if (FogDis != null)
            {
                FogDis();
            }
        }
    }

    public void hideMap()
    {
        // Hides only the background picture; locations and the other children stay active.
        Transform Location_Pic = transform.Find("Location_Pic");

        Location_Pic.gameObject.SetActive(false);
    }

    public void SetMapEnabled(bool enabled = true)
    {
        gameObject.SetActive(enabled);
    }

    /// <summary>
    /// With the default "Level" type, any location with the id matches; any other type matches only
    /// special locations. The first match in sorted order wins, and null is returned when none
    /// matches.
    /// </summary>
    public MapLocation getLocationById(int id, string levelType = "Level")
    {
        return Locations.Find(x => x.location_id == id && (x.specialLocation || levelType == "Level"));
    }
}
