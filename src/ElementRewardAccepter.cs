using System.Collections.Generic;

public class ElementRewardAccepter : MonoBehaviourExt {

	public List<string> idList;
	public List<int> qtyList;

	public void OnClick() {
		if ((idList == null)||(qtyList == null)) return;
		// Pairs ids and quantities by index, stopping at the shorter list. Gem rewards are also
		// reported to JalviRo before being applied.
		for (var i=0;((i<idList.Count)&&(i<qtyList.Count));i++) {
			var rwrd = new LevelReward(qtyList[i], idList[i], false);
			if (rwrd.Type == LevelReward.RewardType.GEMS)
				JalviRo.changeGemsAddNew(GemsCommitReasons.TUTOR_GEMS, string.Empty, string.Empty, string.Empty, string.Empty);
			UserDataStorage.ApplyReward(rwrd, true);
		}
		var fd = new System.Collections.Generic.List<FieldsForPartialCommit>()
		{
			FieldsForPartialCommit.finished_tutorials
		};
		// Commits once after all rewards, naming finished_tutorials as the changed field.
		UserDataStorage.CheckForAcceptedRewardsAndCommit(fd);
	}

}
