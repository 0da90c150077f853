/*
 * Fills a description label and a progress label from a quest. StartCountDown waits
 * PROGRESS_WAIT_TIME, then removes the element from QuestProgressHandler and fades its panel out.
 * The object is destroyed only when that fade ends. Both labels are looked up from their paths on
 * every access.
 */
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// A popup telling a quest's progress; it stays for QuestProgressHandler.PROGRESS_WAIT_TIME,
/// then fades out and leaves the handler.
/// </summary>
public class QuestProgressElement : MonoBehaviourExt
{
    protected UILabel descriptionLabel { get { return transform.Find("Decoration/Description").GetComponent<UILabel>(); } }
    protected UILabel progressLabel { get { return transform.Find("Decoration/Progress").GetComponent<UILabel>(); } }

    public virtual void InitQuestProgress(QuestData quest)
    {
        descriptionLabel.text = quest.GetDescription();
        // Progress is capped at the target, so a quest still counting past its value never shows
        // more than "5/5".
        progressLabel.text = quest.isCompleted ? Localization.instance.Get("#quest_completed_progress")
            : Mathf.Min(quest.progress, quest.value) + "/" + quest.value;
    }

    public void StartCountDown()
    {
        Initializer.WaitForProcedure(QuestProgressHandler.PROGRESS_WAIT_TIME, delegate
        {
            // The element leaves the handler before its fade starts, not after it ends.
            QuestProgressHandler.RemoveElement(this);
            UIPanel panel = GetComponent<UIPanel>();
            HOTween.To(panel, QuestProgressHandler.PROGRESS_REMOVE_TIME, new TweenParms().Prop("alpha", 0f).OnComplete(delegate { Destroy(gameObject); }));
        });
    }
}
