/*
 * Decides whether a map dialog is currently available by checking its unlock string against stored
 * player progress. Checks run in a fixed order and the first failing one returns false: already
 * completed, rank, quest, sector level, then the previous dialog in its anchor chain.
 */
using System;

public class MapDialogData
{
	public string anchorString;

	public int id;

	public int step;

	public int num;

	public int opponentMonsterId;

	public string command;

	public string unlockString;

	public string fadedString;

	public bool IsActual()
	{
		if (UserDataStorage.completedMapIds.Contains(this.id))
		{
			return false;
		}
		if (this.unlockString.Contains("rank"))
		{
			// "rank 5" becomes "5" once spaces and the word are stripped; any other leftover text
			// makes the conversion throw.
			int num = Convert.ToInt32(this.unlockString.Replace(" ", string.Empty).Replace("rank", string.Empty));
			if (num > UserDataStorage.Level)
			{
				return false;
			}
		}
		if (this.unlockString.Contains("quest"))
		{
			QuestHandler.UpdateQuests();
			int questId = Convert.ToInt32(this.unlockString.Replace(" ", string.Empty).Replace("quest", string.Empty));
			QuestData questData = UserDataStorage.CurrentQuests.Find((QuestData x) => x.id == questId);
			if (questData == null || questData.procentProgress < 1f)
			{
				return false;
			}
		}
		MapLevelDataObscured mapLevelDataObscured = new MapLevelDataObscured(this.unlockString, "Sector");
		if (mapLevelDataObscured.sector_id != -1 && !UserDataStorage.LevelCompleted(mapLevelDataObscured))
		{
			return false;
		}
		// A first-step dialog numbered above 1 unlocks only after the dialog numbered one lower
		// under the same anchor is completed.
		if (this.step == 1 && this.num != 1)
		{
			MapDialogData mapDialogData = MapDialogDataHelper.GetAll1StepDialogsByAnchor(this.anchorString).Find((MapDialogData x) => x.num == this.num - 1);
			if (mapDialogData == null || !UserDataStorage.completedMapIds.Contains(mapDialogData.id))
			{
				return false;
			}
		}
		return true;
	}
}
