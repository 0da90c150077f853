/*
 * Shows one guild achievement line: an icon and a value text for a given achievement type, plus,
 * for the level type, a rank line as a Roman numeral. InitAchieve sets the type and shows zero
 * values, and UpdateItem then reads the real values through the controller for that type. Reset
 * and ManualSet rewrite only the value text for the current type.
 */
using UnityEngine;

public class GuildInfoWindowItem : MonoBehaviourExt
{
    private UILabel _Achievement_TF;
    private UILabel Achievement_TF
    {
        get
        {
            if (_Achievement_TF == null)
            {
                _Achievement_TF = transform.Find("Achievement_TF").GetComponent<UILabel>();
            }
            return _Achievement_TF;
        }
    }

    private UILabel _DescrStr_TF;
    private UILabel DescrStr_TF
    {
        get
        {
            if (_DescrStr_TF == null)
            {
                _DescrStr_TF = transform.Find("DescrStr_TF").GetComponent<UILabel>();
            }
            return _DescrStr_TF;
        }
    }

    private UISprite _AchievementImg;
    private UISprite AchievementImg
    {
        get
        {
            if (_AchievementImg == null)
            {
                _AchievementImg = transform.Find("AchievementImg").GetComponent<UISprite>();
            }
            return _AchievementImg;
        }
    }

    public ArchievementsGuildType curType;

    /// <summary>
    /// curType is kept for the later Reset, UpdateItem and ManualSet calls, so this must run first.
    /// </summary>
    public void InitAchieve(ArchievementsGuildType type)
    {
        curType = type;

        AchievementImg.spriteName = GuildInfoWindowItemController.getArchievSpriteByType(type);
        
        // MakePixelPerfect sets the native sprite size, then both axes are scaled back so the old
        // height is kept at the new aspect ratio. Old y 40 and native y 80 give a factor of 0.5,
        // which brings y back to 40 and halves x.
        float old_scale = AchievementImg.transform.localScale.y;
        AchievementImg.MakePixelPerfect();
        float new_scale = old_scale / AchievementImg.transform.localScale.y;
        AchievementImg.transform.localScale = new Vector3(new_scale * AchievementImg.transform.localScale.x, new_scale * AchievementImg.transform.localScale.y, AchievementImg.transform.localScale.z);

        // The rank line is cleared here and only UpdateItem refills it, and only for the level
        // type.
        DescrStr_TF.text = string.Empty;
        Achievement_TF.text = GuildInfoWindowItemController.getArchievDescrByTypeAndVal(curType, 0, 0);
    }

    //Обнуляет значение, на время загрузки. Чтоб не было старых, которые могут пугать
    public void Reset() {
        // Shows zero values while data loads, so old values are not left on screen.
        Achievement_TF.text = GuildInfoWindowItemController.getArchievDescrByTypeAndVal(curType, 0, 0);
    }

    public void UpdateItem()
    {
        int val1 = GuildInfoWindowItemController.getArchievVal1ByType(curType);
        int val2 = GuildInfoWindowItemController.getArchievVal2ByType(curType);
        Achievement_TF.text = GuildInfoWindowItemController.getArchievDescrByTypeAndVal(curType, val1, val2);
        
        // Only the level achievement fills the extra line, turning val1 into a Roman rank; for
        // other types the text is left as it was.
        if (curType == ArchievementsGuildType.LVL) // уровень
        {
            string roman = MyUtil.Int2Roman(val1, true);
            DescrStr_TF.text = Localization.instance.Get("#guild_info_window_rank").Replace("%val%", roman);
        }
        
    }

    /// <summary>
    /// The given value is used as the first value with 0 as the second, without asking the
    /// controller.
    /// </summary>
    public void ManualSet(int val) {
        Achievement_TF.text = GuildInfoWindowItemController.getArchievDescrByTypeAndVal(curType, val, 0);
    }
}
