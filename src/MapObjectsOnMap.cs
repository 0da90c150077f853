using System;
using UnityEngine;

/// <summary>
/// A map object that MapColiderController hit-tests by screen position (map taps do not go
/// through button events); a hit runs its click. Faded objects show greyed.
/// </summary>
public abstract class MapClickable : MonoBehaviourExt
{
    protected abstract void OnClick();

    public bool Collided(Vector3 pressPosition)
    {
        BoxCollider box = GetComponent<BoxCollider>();
        Vector3 world = Initializer.Map_Camera.ScreenToWorldPoint(new Vector3(pressPosition.x, pressPosition.y, box.bounds.center.z));
        if (!gameObject.activeInHierarchy || !box.bounds.Contains(world))
            return false;
        OnClick();
        return true;
    }

    public void setCheckFadedState(bool enabled)
    {
        GetComponent<UISprite>().color = enabled ? Color.white : MapLocation.fadedCastleIconColor;
    }
}

/// <summary>
/// The castle on the map: it leads into the castle sector (or slides to it while locked).
/// </summary>
public class CastleOnMap : MapClickable
{
    public UISprite CastleSprite { get { return GetComponent<UISprite>(); } }

    protected override void OnClick()
    {
        WindowScriptCore<MapWindow>.instance.OnCastleButtonClicked();
    }
}

/// <summary>
/// The ways into and back from the daily (event) sector.
/// </summary>
public class DailyOnMap : MapClickable
{
    protected override void OnClick()
    {
        WindowScriptCore<MapWindow>.instance.OnEventButtonClicked();
    }
}

/// <summary>
/// The guild on the map: it leads into the guild sector; its bar counts down the guild's
/// running research, then shows collect.
/// </summary>
public class GuildOnMap : MapClickable
{
    public BarProgressOnMap time;
    public UISprite CollectImg;

    protected override void OnClick()
    {
        WindowScriptCore<MapWindow>.instance.OnToGuildSectorClicked();
    }

    public void setTimeToCount()
    {
        if (time == null || CollectImg == null)
            return;
        GuildCastleData tower = UserDataStorage.User_Loaded && JalviRo.AllGuildInfo != null && JalviRo.AllGuildInfo.GuildCastleInited
            && UserDataStorage.guildCastleResearch.ResearchType != GuildCastleData.guildBuildingType.NONE
            ? GuildCastleDataHelper.getCurrentTowerByType(UserDataStorage.guildCastleResearch.ResearchType) : null;
        if (tower == null)
        {
            time.setState(false);
            CollectImg.enabled = false;
            return;
        }
        DateTime end = UserDataStorage.guildCastleResearch.ResearchStart.AddSeconds(tower.researchTime + 1);
        bool running = end >= UserDataStorage.serverNowTime;
        if (running)
            time.setTime(end, tower.researchTime + 1);
        else
            time.setState(false);
        CollectImg.enabled = !running;
    }
}

/// <summary>
/// The guild statue: it opens the guild shop.
/// </summary>
public class GuildShopOnMap : MapClickable
{
    protected override void OnClick()
    {
        SoundManager.Play("int_window");
        GuildShopWindow.ShowShop();
    }
}

/// <summary>
/// A monster's speech on the map: a tap shows its line in a bubble.
/// </summary>
public class MapDialog : MapClickable
{
    public MapDialogData Data;

    protected override void OnClick()
    {
        MapSpeechBubble.CreateSpeechBubble(transform.parent, transform, Localization.instance.Get("#map_dialog_" + Data.id), false);
    }
}
