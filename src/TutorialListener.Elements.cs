/*
 * Handles a trigger in two passes: shown steps that list it step on, step back, hide or reappear;
 * then tutorials whose first step lists it as a start trigger open. Elements are collected afresh
 * from every window, inactive ones included.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// TutorialListener's work on the tutorial elements (the TutorialElement objects inside the windows).
/// </summary>
public partial class TutorialListener
{
	private List<TutorialElement> AllElements()
	{
		List<TutorialElement> result = new List<TutorialElement>();
		foreach (WindowScript window in WindowManager.instance.windows.Values)
		foreach (TutorialElement element in window.GetComponentsInChildren<TutorialElement>(true))
		{
			// Elements still without data after initialising are left out, so later lookups read
			// Data safely.
			if (element.Data == null)
			{
				element.initTutor();
			}
			if (element.Data != null)
			{
				result.Add(element);
			}
		}
		return result;
	}

	partial void OnTrigger(TutorialTrigger trigger)
	{
		List<TutorialElement> all = AllElements();
		// A copy is iterated because ChangeStep and Show change shownSteps.
		foreach (ShownStep shown in new List<ShownStep>(shownSteps))
		{
			TutorialData data = shown.Data;
			// Only the first matching list acts.
			if (data.stepTriggers.Contains(trigger))
			{
				ChangeStep(all, shown, 1);
			}
			else if (data.stepBackTriggers.Contains(trigger))
			{
				ChangeStep(all, shown, -1);
			}
			else if (data.hideTriggers.Contains(trigger))
			{
				shown.Obj.SetActive(false);
			}
			else if (data.showTriggers.Contains(trigger))
			{
				shown.Obj.SetActive(true);
				shown.Obj.GetComponent<TutorialElement>().PrepareShow();
			}
		}
		foreach (TutorialElement element in all)
		{
			TutorialData data = element.Data;
			// The id check also blocks restarting a tutorial the first pass just stepped.
			if (data.stepNum == 1 && data.startTriggers.Contains(trigger) && !shownSteps.Exists(s => s.Data.id == data.id)
				&& !UserDataStorage.FinishedTutorialsContains(data.id) && (!element.IsWindowTutorial || element.isParentwindowShown))
			{
				Show(element, data.StartSound, data.StartTutorGameProgress);
			}
		}
	}

	/// <summary>
	/// Hides the step and shows the next (or previous) one; after the last step the tutorial is finished.
	/// </summary>
	private void ChangeStep(List<TutorialElement> all, ShownStep shown, int shift)
	{
		TutorialData data = shown.Data;
		shownSteps.Remove(shown);
		shown.Obj.SetActive(false);
		// Past the last step nothing matches and the tutorial is finished; stepping back from step
		// 1 just closes it.
		TutorialElement next = all.Find(e => e.Data.id == data.id && e.Data.stepNum == data.stepNum + shift);
		if (next != null)
		{
			Show(next, next.Data.StepSound, next.Data.StepTutorGameProgress);
		}
		else if (shift > 0)
		{
			UserDataStorage.AddFinishedTutorial(data.id);
		}
	}

	private void Show(TutorialElement element, string sound, string gameProgress)
	{
		shownSteps.Add(new ShownStep { Data = element.Data, Obj = element.gameObject });
		element.Status = "Shown";
		element.gameObject.SetActive(true);
		element.PrepareShow();
		Transform okButton = element.transform.Find("Anchor/Objects/OkButton");
		if (okButton != null)
		{
			ButtonEventListener.AddFunctionToButton(okButton.gameObject, delegate { GetTrigger(TutorialTrigger.OK_TUTORIAL_BUTTON_CLICKED); });
		}
		if (!string.IsNullOrEmpty(sound))
		{
			SoundManager.Play(sound);
		}
		if (!string.IsNullOrEmpty(gameProgress))
		{
			StatisticsHelper.SendGameProgress(gameProgress);
		}
	}
}
