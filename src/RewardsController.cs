/*
 * Lays out a vertical column of remote reward items under this transform from a list of reward
 * data and animates their removal and fading with HOTween. InitRewards destroys existing reward
 * children and instantiates one prefab copy per entry. RemoveElement fades one item out and slides
 * the items beneath it up to close the gap, and TweenPanels fades the parent panel and every item
 * together. ClearRewards creates the tracked list lazily, so InitRewards must run before the
 * members that iterate it.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using static Holoville.HOTween.Core.TweenDelegate;

public class RewardsController : MonoBehaviourExt 
{
    public static readonly float CONTAINER_REWARD_GAP = 105f;
    public static readonly float CONTAINER_REWARD_TOP_GAP = 135f;

    private static GameObject _rewardPref;
    /// <summary>
    /// Loaded from Resources once and shared by every instance.
    /// </summary>
    private static GameObject rewardPref {
        get {
            if (_rewardPref == null) { _rewardPref = Resources.Load("Prefabs/RewardElement") as GameObject; }
            return _rewardPref; }
    }

    private List<RemoteRewardItem> _remoteRewards;

    /// <summary>
    /// Returns 0 before InitRewards has created the list.
    /// </summary>
    public int RemoteRewardCount() { 
        int result =  0;
        if (_remoteRewards != null)
        {
            result = _remoteRewards.Count;
        }
        return result;
    }
    
    public void InitRewards(List<RemoteRewardData> rewards)
    {
        ClearRewards();
        
        for (int i = 0; i < rewards.Count; i++)
        {
            // Row i sits at y = -135 - i*105, so the third reward (i = 2) lands at -345.
            _remoteRewards.Add(CreateRemoteRewardItem(transform, new Vector3(0, -CONTAINER_REWARD_TOP_GAP - i*CONTAINER_REWARD_GAP, 0), rewards[i]));
        }
    }
    
    public void RemoveElement(RemoteRewardItem element)
    {
        // Removed from the list immediately, so RemoteRewardCount and later TweenPanels calls
        // ignore it while it fades.
        _remoteRewards.Remove(element);
        
        TweenCallback callback = () => { Destroy(element.gameObject); };
        // Fades the item over 0.2 s and destroys its object only when the fade completes.
        HOTween.To(element.GetComponent<UIPanel>(), 0.2f, new TweenParms().Prop("alpha", 0).OnComplete(callback));
        foreach (RemoteRewardItem item in _remoteRewards)
        {
            // Items lower on screen move up by one gap (105) in step with the fade, closing the
            // hole.
            if (item.transform.localPosition.y < element.transform.localPosition.y)
            {
                HOTween.To(item.transform, 0.2f, new TweenParms().Prop("localPosition", item.transform.localPosition + new Vector3(0, CONTAINER_REWARD_GAP, 0)));
            }
        }
    }
    
    public void TweenPanels(float time, float alpha)
    {
        // A time of zero or less applies the alpha at once instead of tweening.
        if (time > 0)
        {
            HOTween.To(transform.parent.GetComponent<UIPanel>(), time, new TweenParms().Prop("alpha", alpha));
        }
        else
        {
            transform.parent.GetComponent<UIPanel>().alpha = alpha;
        }
        foreach (RemoteRewardItem item in _remoteRewards)
        {
            if (time > 0)
            {
                HOTween.To(item.GetComponent<UIPanel>(), time, new TweenParms().Prop("alpha", alpha));
            }
            else
            {
                item.GetComponent<UIPanel>().alpha = alpha;
            }
        }
    }
    
    private void ClearRewards()
    {
        if (_remoteRewards == null) { _remoteRewards = new List<RemoteRewardItem>(); }
        _remoteRewards.Clear();

        // Iterates children backwards and destroys only those carrying RemoteRewardItem, leaving
        // other children in place.
        for (int i = transform.childCount - 1; i > -1; i--)
        {
            if (transform.GetChild(i).GetComponent<RemoteRewardItem>() != null)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }
    }

    private static RemoteRewardItem CreateRemoteRewardItem(Transform item_parent, Vector3 coords, RemoteRewardData reward_data)
    {
        var item = Instantiate(rewardPref) as GameObject;
        item.transform.parent = item_parent;
        item.transform.localPosition = coords;
        // Assigning parent keeps world scale, so the prefab's scale is copied back to make the
        // local scale match the prefab.
        item.transform.localScale = rewardPref.transform.localScale;
        item.name = "item_" + reward_data.id;

        var reward = item.GetComponent<RemoteRewardItem>();
        reward.Init(reward_data);

        // Target width is the world width less 150 units.
        reward.RescaleToWidth(Initializer.instance.GetWorldWidth() - 150);

        return reward;
    }
}
