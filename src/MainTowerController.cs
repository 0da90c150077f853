using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The castle's main tower panel: the next tower level and what it unlocks, one line each
/// (children Unlock_1 ... Unlock_N); with nothing left, the mastered text.
/// </summary>
public class MainTowerController : MonoBehaviourExt
{
    const int LINES = 5;

    UILabel Label(string path) { return transform.Find(path).GetComponent<UILabel>(); }

    public void setResearchTower(List<string> unlocks, int level)
    {
        SetLines(unlocks, level);
    }

    public void setMainTower(List<CastleBuildinsData> unlocks, int level)
    {
        SetLines(unlocks.ConvertAll(x => Localization.instance.Get("#tower_with_level")
            .Replace("%name%", Localization.instance.Get("#" + x.subType.ToString().ToLower() + "_name")).Replace("%val%", Localization.instance.Get("#castle_rom_level_" + x.level))), level);
    }

    public void setAllLocked()
    {
        SetLines(new List<string>(), -1);
        Label("Level_TF").text = Localization.instance.Get("#tower_is_mastered");
    }

    void SetLines(List<string> lines, int level)
    {
        Label("Level_TF").text = Localization.instance.Get("#next_level").Replace("%val%", level.ToString());
        for (int i = 0; i < LINES; i++)
        {
            UILabel line = Label("Unlock_" + (i + 1));
            line.gameObject.SetActive(i < lines.Count);
            if (i < lines.Count)
                line.text = lines[i];
        }
    }
}
