/*
 * Keeps each quest paired with its row in the order added. AddQuest copies the "Quest" child (or
 * makes an empty object), wires its get button to take the reward, and re-lays all rows.
 * RemoveQuest also re-lays all rows. UpdateQuests places rows by list index and refreshes their
 * labels. InitContainer destroys the old rows, so a container can be reused for another metatype.
 * Fades run through HOTween on every UIWidget of a row.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// One tab of the quest window: the quests of one metatype, each shown as a row (a copy of the
/// "Quest" child) with its description, progress and reward.
/// </summary>
public class QuestContainer : MonoBehaviour
{
	/// <summary>
	/// Rows go downward 110 apart, so the row at index 2 sits at y = -220.
	/// </summary>
	static readonly float ROW_HEIGHT = 110f;

	private readonly List<KeyValuePair<QuestData, GameObject>> quests = new List<KeyValuePair<QuestData, GameObject>>();

	public QuestData.QuestMetatype metatype { get; private set; }
	public int questNumber { get { return quests.Count; } }
	public int completedQuestNumber { get { return quests.FindAll(x => x.Key.isCompleted).Count; } }

	public void InitContainer(QuestData.QuestMetatype _metatype, int _index)
	{
		metatype = _metatype;
		foreach (KeyValuePair<QuestData, GameObject> pair in quests)
			Destroy(pair.Value);
		quests.Clear();
	}

	public void AddQuest(QuestData quest, bool tweening)
	{
		Transform template = transform.Find("Quest");
		// Without a template the row is an empty object, so SetText and the button lookups find
		// nothing and skip it.
		GameObject row = template != null ? Instantiate(template.gameObject) : new GameObject("Quest");
		row.name = "Quest_" + quest.id;
		row.transform.parent = transform;
		row.SetActive(true);
		quests.Add(new KeyValuePair<QuestData, GameObject>(quest, row));
		Transform get = row.transform.Find("GetButton");
		if (get != null)
			ButtonEventListener.AddFunctionToButton(get.gameObject, () => { if (quest.TakeReward()) WindowScriptCore<QuestWindow>.instance.ShowReward(quest.reward); });
		UpdateQuests();
		if (tweening)
			TweenAlpha(row, 0f, 1f, 0.3f);
	}

	public void RemoveQuest(QuestData quest, bool tweening)
	{
		// The match is by id, not by reference, so a copy of the same quest still finds its row;
		// an unknown id does nothing.
		int i = quests.FindIndex(x => x.Key.id == quest.id);
		if (i < 0) return;
		Destroy(quests[i].Value);
		quests.RemoveAt(i);
		UpdateQuests();
	}

	/// <summary>
	/// Lays the rows out top to bottom and refreshes their texts; a completed quest shows its
	/// reward button.
	/// </summary>
	public void UpdateQuests()
	{
		for (int i = 0; i < quests.Count; i++)
		{
			QuestData quest = quests[i].Key;
			Transform row = quests[i].Value.transform;
			// Positions come from the index each time, so a removed row leaves no gap.
			row.localPosition = new Vector3(0f, -i * ROW_HEIGHT, 0f);
			SetText(row, "Description", quest.GetDescription());
			// A procentProgress of 0.456 shows as "46%".
			SetText(row, "Progress", quest.isCompleted ? Localization.instance.Get("#quest_completed") : Mathf.RoundToInt(quest.procentProgress * 100) + "%");
			SetText(row, "Reward", quest.reward != null ? quest.reward.quantity.ToString() : string.Empty);
			Transform get = row.Find("GetButton");
			if (get != null) get.gameObject.SetActive(quest.CanGet());
		}
	}

	static void SetText(Transform row, string child, string text)
	{
		Transform label = row.Find(child);
		if (label != null && label.GetComponent<UILabel>() != null)
			label.GetComponent<UILabel>().text = text;
	}

	public void TweenAllQuestsAlpha(float alpha, float time)
	{
		foreach (KeyValuePair<QuestData, GameObject> pair in quests)
			TweenAlpha(pair.Value, -1f, alpha, time);
	}

	static void TweenAlpha(GameObject row, float from, float to, float time)
	{
		foreach (UIWidget widget in row.GetComponentsInChildren<UIWidget>())
		{
			// A negative from keeps each widget's current alpha, which TweenAllQuestsAlpha relies
			// on; a time of zero or less sets the alpha at once.
			if (from >= 0f) widget.alpha = from;
			if (time <= 0f) widget.alpha = to;
			else HOTween.To(widget, time, new TweenParms().Prop("alpha", to));
		}
	}
}
