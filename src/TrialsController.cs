/*
 * Lays out trial entries as a vertical column of prefab instances under this transform and fades
 * them along with the parent panel. InitTrials destroys existing children that carry a
 * TrialElement. It then creates one prefab instance per TrialeData and rescales each to the world
 * width minus the gap. TweenPanels sets or tweens alpha on the parent UIPanel and on each entry's
 * UIPanel. It iterates the list that InitTrials creates, so InitTrials must run first.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class TrialsController : MonoBehaviourExt
{
    public static readonly float CONTAINER_TRIALS_GAP = 160;
#region buildingTrials
    private List<TrialElement> _trialItems;
#endregion
    public static readonly float CONTAINER_TRIALS_TOP_GAP = 160;
#region service funcions
    /// <summary>
    /// Returns zero before InitTrials has run, and otherwise the number of entries created.
    /// </summary>
    public int RemoteRewardCount()
    {
        int res = 0;
        if (_trialItems != null)
            res = _trialItems.Count;
        return res;
    }
#endregion
#region building state functions
    public void InitTrials(List<TrialeData> trials)
    {
        ClearTrials();
        for (int i = 0; i < trials.Count; i++)
        {
            // Entry i sits at y = -(160 + i * 160); for example, index 2 is at -480.
            _trialItems.Add(CreateTrialElement(transform, new Vector3(0, -CONTAINER_TRIALS_TOP_GAP - i * CONTAINER_TRIALS_GAP, 0), trials[i], i));
        }
    }
	public void TweenPanels(float time, float alpha)
	{
		// A zero or negative time sets alpha at once instead of tweening.
		if(time>0)
		{
			HOTween.To(transform.parent.GetComponent<UIPanel>(),time,new TweenParms().Prop("alpha",alpha));
		}
		else
		{
			transform.parent.GetComponent<UIPanel>().alpha=alpha;
		}
        foreach (TrialElement element in _trialItems)
        {
			if(time>0)
			{
			    HOTween.To(element.GetComponent<UIPanel>(),time,new TweenParms().Prop("alpha", alpha));
			}
			else
			{
				element.GetComponent<UIPanel>().alpha=alpha;
			}
			
		}
	}
    private void ClearTrials()
    {
        if (_trialItems == null)
            _trialItems = new List<TrialElement>();
        _trialItems.Clear();
        // Walks child indices from the end while destroying; only children with a TrialElement are
        // removed, and all other children stay.
        for (int i = transform.childCount - 1; i > -1; i--)
        {
            if (transform.GetChild(i).GetComponent<TrialElement>()!=null)
                Destroy(transform.GetChild(i).gameObject);
        }
    }
    private static TrialElement CreateTrialElement(Transform item_parent, Vector3 coords, TrialeData trial_data,int id)
    {
        GameObject loadedItem_pref = (GameObject)Resources.Load("Prefabs/TrialsElementPrefabs/" + trial_data.prefName);
        if(loadedItem_pref==null)
        {
            Debug.LogError("There is no prefab with such name!!!!!"+trial_data.prefName);
            loadedItem_pref = (GameObject)Resources.Load("Prefabs/TrialsElementPrefabs/trial_mon_beast");//Warning. It is anotner pref, just to not have a crature with null pointer exeption
        }
        GameObject created_tournament_item = (GameObject)Instantiate(loadedItem_pref);
        created_tournament_item.transform.parent = item_parent;
        created_tournament_item.transform.localPosition = coords;
        // Setting the parent can change local scale, so the prefab's own scale is applied again.
        created_tournament_item.transform.localScale = loadedItem_pref.transform.localScale;
        // The object name uses the trial's id, while the id passed to setCurState is the list
        // index.
        created_tournament_item.name = "item_" + trial_data.id;

        TrialElement newElement = created_tournament_item.GetComponent<TrialElement>();
        newElement.setCurState(trial_data,id);
        newElement.RescaleToWidth(Initializer.instance.GetWorldWidth() - CONTAINER_TRIALS_GAP);
        return newElement;
    }
#endregion
}
