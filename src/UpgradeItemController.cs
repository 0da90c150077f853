/*
 * Shows one resource slot: an icon sprite and a count label, both found by child name.
 */
using UnityEngine;

public class UpgradeItemController : MonoBehaviourExt
{
    private UILabel _ResourseCount = null;
    private UILabel ResourseCount
    {
        get
        {
            if (_ResourseCount == null)
                _ResourseCount = transform.Find("Label").GetComponent<UILabel>();
            return _ResourseCount;
        }
    }
    private UISprite _ResourseType = null;
    private UISprite ResourseType
    {
        get
        {
            if (_ResourseType == null)
                _ResourseType = transform.Find("icon").GetComponent<UISprite>();
            return _ResourseType;
        }
    }
    public void setReward(string resource, string resCount)
    {
        ResourseType.spriteName = resource;
        // MakePixelPerfect sets the icon to its sprite's native size, and the factor then restores
        // the previous height while keeping the new aspect ratio. Example: 40 high before and a
        // native size of 80 by 60 give a factor of 0.5 and a final scale of 40 by 30.
        float heightBefore = ResourseType.transform.localScale.y;
        ResourseType.MakePixelPerfect();
        float heightAfter = ResourseType.transform.localScale.y;
        float scaleFactor = heightBefore / heightAfter;
        Vector3 pixelPerfectScale = ResourseType.transform.localScale;
        ResourseType.transform.localScale = new Vector3(scaleFactor * pixelPerfectScale.x, scaleFactor * pixelPerfectScale.y, pixelPerfectScale.z);
        ResourseCount.text = resCount;
    }
}
