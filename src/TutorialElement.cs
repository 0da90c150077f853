/*
 * Holds a tutorial step's data and the UI elements that tween in with it. PrepareShow marks each
 * element as allowed to fly, runs Init on those not yet started, then tweens them in. OnDisable
 * withdraws that permission. initTutor builds its own one-step data for an object named
 * "WindowTutorial", or otherwise looks up data by id and step.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialElement : MonoBehaviourExt {

	public List<ElementTweenShow> elementsToShowOnEnabled = new List<ElementTweenShow>();

	public int id;
	public int step;

	public TutorialData Data;
	public bool IsWindowTutorial;

	public string Status = "Not shown";

	public bool isParentwindowShown
	{
		// Assumes a WindowScript on the grandparent; a missing parent or component throws here.
		get { return transform.parent.parent.GetComponent<WindowScript>().isShown; }
	}

	public void PrepareShow()
	{
		foreach(ElementTweenShow element in elementsToShowOnEnabled)
		{
			element.FlyAccepted = true;
			if (!element.started)
			{
				element.Init();
			}
			element.TweenShow();
		}
	}

	void OnDisable()
	{
		foreach(ElementTweenShow element in elementsToShowOnEnabled)
		{
			element.FlyAccepted = false;
		}
	}


	public void initTutor()
	{
		if (gameObject.name == "WindowTutorial")
	      {
		      // One step that starts when a window opens and advances on the OK button, with no
		      // show, hide or step-back triggers.
		      Data = new TutorialData();

		      Data.id = id;
		      Data.stepNum = 1;

		      Data.showTriggers = new List<TutorialListener.TutorialTrigger>();
		      Data.hideTriggers = new List<TutorialListener.TutorialTrigger>();
		      Data.startTriggers = new List<TutorialListener.TutorialTrigger>();

		      Data.startTriggers.Add(TutorialListener.TutorialTrigger.WINDOW_OPENED);

		      Data.stepTriggers = new List<TutorialListener.TutorialTrigger>();

		      Data.stepTriggers.Add(TutorialListener.TutorialTrigger.OK_TUTORIAL_BUTTON_CLICKED);

		      Data.stepBackTriggers = new List<TutorialListener.TutorialTrigger>();


		      IsWindowTutorial = true;


	      }
	      else
	      {
		      // List.Find returns null when no tutorial matches both id and step.
		      Data = TutorialDataHelper.allTutorials.Find (obj => obj.id == id && obj.stepNum == step);
	      }
	}
}
