using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// One side of the monster comparison: picture, name, level and the main stats; against the
/// other side a better stat shows green and a worse one red.
/// </summary>
public class MonsterCompareItem : MonoBehaviour
{
    static readonly string[] STATS = { "Attack", "Defence", "Health", "Regen", "Speed" };
    const float ROW_STEP = 40f;

    MonsterData data;

    UILabel Stat(string name) { return transform.Find("Stats/" + name + "_TF").GetComponent<UILabel>(); }

    static float[] Values(MonsterData m)
    {
        return new float[] { m.attack, m.defence, m.max_health, m.regen, m.speed };
    }

    /// <summary>
    /// slide brings the card in from the left (or right); maxLevel marks the stats as those of
    /// the last level; animate fades the picture in.
    /// </summary>
    public void InitMonster(MonsterData monster, bool showName, bool slide = false, bool fromLeft = true, bool maxLevel = false, bool animate = false)
    {
        data = monster;
        Monster picture = transform.Find("Monster").GetComponent<Monster>();
        picture.Data = monster;
        transform.Find("Name_TF").GetComponent<UILabel>().text = showName ? monster.GetName() : string.Empty;
        transform.Find("Level_TF").GetComponent<UILabel>().text = (maxLevel ? Localization.instance.Get("#max_level") + " " : string.Empty) + monster.level;
        float[] values = Values(monster);
        for (int i = 0; i < STATS.Length; i++)
            Stat(STATS[i]).text = Mathf.RoundToInt(values[i]).ToString();
        if (slide)
        {
            Transform stats = transform.Find("Stats");
            Vector3 pos = stats.localPosition;
            stats.localPosition = pos + new Vector3(fromLeft ? -100f : 100f, 0f, 0f);
            HOTween.To(stats, 0.2f, new TweenParms().Prop("localPosition", pos));
        }
        if (animate)
        {
            picture.Image.alpha = 0f;
            HOTween.To(picture.Image, 0.3f, new TweenParms().Prop("alpha", 1f));
        }
    }

    public void SetLayout()
    {
        for (int i = 0; i < STATS.Length; i++)
            Stat(STATS[i]).transform.localPosition = new Vector3(0f, -ROW_STEP * i, 0f);
    }

    public void MakeCompare(MonsterData other)
    {
        float[] mine = Values(data);
        float[] theirs = Values(other);
        for (int i = 0; i < STATS.Length; i++)
            Stat(STATS[i]).color = mine[i] > theirs[i] ? Color.green : mine[i] < theirs[i] ? Color.red : Color.white;
    }

    public void ResetCompare()
    {
        foreach (string stat in STATS)
            Stat(stat).color = Color.white;
    }

    public void ResizeToWidth(float width)
    {
        Transform bg = transform.Find("BG");
        bg.localScale = new Vector3(width, bg.localScale.y, bg.localScale.z);
    }
}
