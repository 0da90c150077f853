/*
 * Builds rows of the guild boss raid rating from one prefab, loaded from Resources on first use
 * and then cached. CreateBossRaidRatingElement places and scales a copy and attaches its data.
 * Init must be called afterwards to fill the labels, flag, friend mark and frame color from that
 * data.
 */
using UnityEngine;

/// <summary>
/// A row of the guild raid rating: place, flag, name, level and damage dealt to the boss.
/// </summary>
public class BossRaidRatingElement : MonoBehaviourExt
{
    static GameObject _prefab;
    static GameObject Prefab { get { return _prefab ?? (_prefab = (GameObject)Resources.Load("Prefabs/BossRaidRatingElement")); } }

    static Vector2 _standart = Vector2.zero;

    /// <summary>
    /// The size of an unscaled row, measured once on a throwaway row.
    /// </summary>
    public static Vector2 StandartElementRectangle
    {
        get
        {
            // Zero stands for "not yet measured", so the probe row is created and destroyed only
            // on the first read.
            if (_standart == Vector2.zero)
            {
                GameObject probe = (GameObject)Instantiate(Prefab);
                Vector3 size = NGUIMath.CalculateAbsoluteWidgetBounds(probe.transform, false).size;
                _standart = new Vector2(size.x, size.y);
                Destroy(probe);
            }
            return _standart;
        }
    }

    public GuildBossRaidRatingData Data { get; private set; }

    public static BossRaidRatingElement CreateBossRaidRatingElement(Transform parent, Vector3 localPosition, float scaleMult, GuildBossRaidRatingData data)
    {
        GameObject go = (GameObject)Instantiate(Prefab);
        go.transform.parent = parent;
        go.transform.localPosition = localPosition;
        Vector3 scale = Prefab.transform.localScale;
        // Only x and y are multiplied, and z keeps the prefab's value: scaleMult 0.5 on a (1,1,1)
        // prefab gives (0.5,0.5,1).
        go.transform.localScale = new Vector3(scale.x * scaleMult, scale.y * scaleMult, scale.z);
        // The row's position number goes into the object name, so each row has its own name under
        // the parent.
        go.name = "boss_raid_rating_element" + data.position;
        BossRaidRatingElement element = go.GetComponent<BossRaidRatingElement>();
        element.Data = data;
        return element;
    }

    UILabel Label(string path) { return transform.Find(path).GetComponent<UILabel>(); }

    public void Init()
    {
        Label("Position_TF").text = Data.position.ToString();
        Label("Name_TF").text = Data.playerName;
        Label("Level_TF").text = ((int)Data.level).ToString();
        Label("Damage_TF").text = Data.damage.ToString();
        transform.Find("Flag").GetComponent<UISprite>().spriteName = Data.GetSpriteByCountry();
        transform.Find("Friend").gameObject.SetActive(Data.Is_Friend);
        // The player's own row, matched by account id, gets a yellow frame; every other row gets
        // white.
        transform.Find("Frame").GetComponent<UISprite>().color = Data.accountId == JalviRo.GetAccountId() ? Color.yellow : Color.white;
    }
}
